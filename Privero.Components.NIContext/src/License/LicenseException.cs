/*
 * Exception type that passes only a message string to Exception.
 */
using System;

namespace Privero.Components.NIContext.License
{
    public class LicenseException : Exception
    {
        public LicenseException(String strMsg) : base(strMsg) { }
    }
}
