/*
 * Lists lowercase status names as string constants: six plain states, and an invitation value set
 * apart from them.
 */
using System;


namespace keymanagerV2win
{
    /// <summary>
    /// ステータスKeyname
    /// </summary>
    static class State
    {
        public const String Ready = "ready";
        public const String Requested = "requested";
        public const String Approved = "approved";
        public const String Dropped = "dropped";
        public const String Rejected = "rejected";
        public const String Failure = "failure";

        /// <summary>
        /// Same text as epsapInfoValue.invitation, but a separate constant.
        /// </summary>
        public const String invitation = "invitation";
    }
}
