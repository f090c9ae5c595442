namespace keymanagerV2win
{
    /// <summary>
    /// Plain holder of values for the web API component. Every field, including Port, is a string,
    /// and nothing is validated here.
    /// </summary>
    public class InfomationBeforeApplication
    {
        /// <summary>
        ///  web APIコンポーネントの Host プロパティに設定する値の格納先変数 
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        ///  web APIコンポーネントの Port プロパティに設定する値の格納先変数 
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        ///  web APIコンポーネントの UserID プロパティに設定する値の格納先変数 
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        ///  web APIコンポーネントの StorageLocation プロパティに設定する値の格納先変数 
        /// </summary>
        public string StrageLocation { get; set; }

        /// <summary>
        ///  web APIコンポーネントの Email に設定する値の格納先変数 
        /// </summary>
        public string Mailaddress { get; set; }

        /// <summary>
        ///  web APIコンポーネントの ApplyReason プロパティに設定する値の格納先変数 
        /// </summary>
        public string ApplyReason { get; set; }

        /// <summary>
        ///  web APIコンポーネントの「デバイスメモ項目数分のテーブル」に設定する値の格納先変数 
        ///  要素名として Title を使用し、値として Value を使用する
        /// </summary>
        public string DeviceNoteTitle { get; set; }
        /// <summary>
        /// Title and Value form one device-note pair, so this holds a single note item.
        /// </summary>
        public string DeviceNoteValue { get; set; }
    }
}
