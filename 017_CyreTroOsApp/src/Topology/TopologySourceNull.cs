namespace CyreTro.Os.App
{
    /// <summary>
    /// The source published when a room has none of the kind watched: invisible, with empty
    /// names, no device and no group; selecting it does nothing.
    /// </summary>
    public class TopologySourceNull : ITopologySource
    {
        public uint Index => 0;
        public string Name => string.Empty;
        public string Type => string.Empty;
        public string SystemName => string.Empty;
        public bool Visible => false;
        public IDevice Device => null;
        public ITopologyGroup Group => null;

        public void Select()
        {
        }
    }
}
