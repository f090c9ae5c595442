namespace keymanagerV2win
{
    /// <summary>
    /// Result of Connection.StartHostConnectionAndVerifyAsync.
    /// </summary>
    public class ConnectResult
    {
        public bool isConnected { get; set; }

        /// <summary>
        /// Why the connection failed.
        /// </summary>
        public string message { get; set; }

        public ServerCertVerify server_cert_verify { get; set; }
    }
}
