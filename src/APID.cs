namespace keymanagerV2win
{
    /// <summary>
    /// The identifiers shown on the APID page, with the CustomConfig flags that switch its
    /// buttons ("yes" or "no").
    /// </summary>
    public class APID
    {
        public string UserAPID { get; set; }

        public string ComputerAPID { get; set; }

        public string legacyUserAPID { get; set; }

        public string legacyComputerAPID { get; set; }

        public string titleLegacyUserAPID { get; set; }

        public string titleLegacyComputerAPID { get; set; }

        public string IsVisibilityCopy { get; set; }

        public string IsVisibilityMail { get; set; }

        public string IsUsingUserStrage { get; set; }

        public string IsUsingComputerStrage { get; set; }
    }
}
