namespace keymanagerV2win
{
    /// <summary>
    /// How the server's certificate was checked, inside ConnectResult.
    /// </summary>
    public class ServerCertVerify
    {
        public bool isVerified { get; set; }

        /// <summary>
        /// true when the server's CA certificate is installed.
        /// </summary>
        public bool isTrusted { get; set; }
    }
}
