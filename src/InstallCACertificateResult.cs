namespace keymanagerV2win
{
    /// <summary>
    /// Result of Connection.VerifyAndInstallCACertificationAsync.
    /// </summary>
    public class InstallCACertificateResult
    {
        /// <summary>
        /// 1 when the CA certificate was installed now, 0 when it already was.
        /// </summary>
        public int countOfInstalledCACertificate { get; set; }

        public string message { get; set; }
    }
}
