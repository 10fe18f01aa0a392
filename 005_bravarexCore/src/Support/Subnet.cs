using CyreTro.Net.Core;
using CyreTro.Os.App;

namespace bravarex.Core.Support
{
    /// <summary>
    /// One network adapter as the media network lists it; selecting it makes it the adapter in use.
    /// </summary>
    internal class Subnet : ISubnet
    {
        private readonly Action<NetworkAdapter> setAdapter;
        private NetworkAdapter adapter;

        public Subnet(Action<NetworkAdapter> setAdapter, NetworkAdapter adapter, string name, bool selected, bool connected)
        {
            this.setAdapter = setAdapter;
            this.adapter = adapter;
            Name = name;
            AsUint = adapter.Subnet();
            Selected = selected;
            Connected = connected;
        }

        public string Name { get; }
        public uint AsUint { get; }
        public bool Selected { get; }
        public bool Connected { get; }

        /// <summary>
        /// Does nothing once the list holding this entry has been rebuilt (disposed).
        /// </summary>
        public void Select()
        {
            if (adapter != null)
            {
                setAdapter(adapter);
            }
        }

        public void Dispose()
        {
            adapter = null;
        }
    }
}
