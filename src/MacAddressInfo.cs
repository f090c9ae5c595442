namespace keymanagerV2win
{
    /// <summary>
    /// The network adapter shown on the detailed information tab.
    /// </summary>
    public class MacAddressInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public string MacAddress { get; set; }

        public string IpAddress { get; set; }
    }
}
