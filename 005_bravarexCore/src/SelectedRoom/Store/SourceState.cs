/*
 * Holds one source entry in a room's source list, with Selected marking the source currently
 * chosen.
 */
namespace bravarex.Core.SelectedRoom.Store
{
    public class SourceState
    {
        public SourceState(string id, string udn, string name, string type, string systemName, bool selected)
        {
            Id = id;
            Udn = udn;
            Name = name;
            Type = type;
            SystemName = systemName;
            Selected = selected;
        }

        public string Id { get; private set; }
        public string Udn { get; private set; }
        public string Name { get; private set; }
        public string Type { get; private set; }
        /// <summary>
        /// The constructor always overwrites this initial empty string, so a null systemName
        /// argument leaves SystemName null.
        /// </summary>
        public string SystemName { get; private set; } = string.Empty;
        public bool Selected { get; private set; }
    }
}
