/*
 * Exception with a fixed message for deliberate failures; the two string constants are public and
 * not read by the class itself.
 */
using System;

namespace Talratix
{
    class CrashOnDemandException : Exception
    {
        public const string CrashTheAppString = "sudo: So long and thanks for all the fish";
        public const string CrashTheBridgeString = "sudo: So sad that it should come to this";

        public CrashOnDemandException()
            : base("This exception was triggerred on purpose")
        {
        }
    }
}
