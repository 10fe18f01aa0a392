namespace CyreTro.Os.Support
{
    /// <summary>
    /// The adapter a support handler reports: no address when not connected, else the IPv4 address
    /// given as a uint with its first byte lowest.
    /// </summary>
    public class HandlerAdapter : IAdapter
    {
        public HandlerAdapter()
        {
        }

        public HandlerAdapter(uint aAddress)
        {
            Address = new System.Net.IPAddress(aAddress).ToString();
        }

        public string Address { get; }
    }
}
