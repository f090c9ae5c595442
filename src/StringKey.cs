/*
 * Gathers key names as string constants, so code that stores a value and code that reads it agree
 * on the exact key.
 */
using System;

namespace keymanagerV2win
{
    /// <summary>
    /// SSP,SPに渡すデータのキー名
    /// </summary>
    static class StringKey
    {
        public const String errorMessage = "errorMessage";

        public const String apidUser = "apidUser";

        public const String apidComputer = "apidComputer";

        public const String logonInfo = "logonInfo";
        /// <summary>
        /// The key text is the shorter "customConf", not the constant's name.
        /// </summary>
        public const String customConfig = "customConf";
        public const String state = "state";
        public const String userMailaddress = "userMailAddress";

        public const String macAddress = "macAddress";

        public const String certDetail = "certDetail";

        /// <summary>
        /// These two keys are just "user" and "computer".
        /// </summary>
        public const String strageUser = "user";
        public const String strageComputer = "computer";

        public const String version = "version";
    }
}
