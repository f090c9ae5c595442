namespace keymanagerV2win
{
    /// <summary>
    /// Version and copyright shown on the product information tab.
    /// </summary>
    public class ProductInfo
    {
        public string Version { get; set; }

        public string Copyright { get; set; }
    }
}
