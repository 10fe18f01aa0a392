/*
 * Presents one topology source as a room-listed source. Id, Udn and Name come from the caller,
 * while Type and SystemName are read from the topology source once, in the constructor. Playing
 * delegates to the topology source's Select.
 */
using bravarex.Core.SelectedRoom.Store;
using MvvmCross;
using CyreTro.Os.App;
using Redux;

namespace bravarex.Core.SelectedRoom.Models
{
    internal class Source : ISource
    {
        private readonly string roomId;
        private readonly ITopologySource source;

        /// <summary>
        /// The source argument is dereferenced at once, so it must not be null. Later changes to
        /// its Type or SystemName are not picked up.
        /// </summary>
        public Source(string roomId, string id, string udn, string name, ITopologySource source)
        {
            this.roomId = roomId;
            this.source = source;
            Id = id;
            Udn = udn;
            Name = name;
            Type = source.Type;
            SystemName = source.SystemName;
        }

        public string Id { get; private set; }
        public string Udn { get; private set; }
        public string Name { get; private set; }
        public string Type { get; private set; }
        public string SystemName { get; private set; }

        public void Play()
        {
            source.Select();
        }

        private void Dispatch(IAction action)
        {
            Mvx.IoCProvider.Resolve<IStore<AppState>>().Dispatch(action);
        }
    }
}
