/*
 * Holds two string constants, "invitation" and "application".
 */
using System;

namespace keymanagerV2win
{
    static class epsapInfoValue
    {
        public const String invitation = "invitation";
        public const String application = "application";
    }
}
