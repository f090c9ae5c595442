namespace keymanagerV2win
{
    /// <summary>
    /// The administrator's customization of the client. The flags hold "yes" or "no".
    /// </summary>
    public class CustomConfig
    {
        /// <summary>
        /// Preset server as "host:port", or empty.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Port for downloading the CA certificate.
        /// </summary>
        public string HttpPort { get; set; }

        public string IsReadonlyHost { get; set; }

        public string IsUsingUserStrage { get; set; }

        public string IsUsingComputerStrage { get; set; }

        public string IsVisibilityCopyButton { get; set; }

        public string IsVisibilityMailButton { get; set; }
    }
}
