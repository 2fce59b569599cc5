/*
 * Turns a SecureString back into plain text through NetworkCredential's Password property.
 */
using System.Net;
using System.Security;

namespace Pegasus.Common.Utilities
{
    public static class SecureStringExtensions
    {
        public static string Decrypt(this SecureString value)
        {
            return new NetworkCredential(string.Empty, value).Password;
        }
    }
}
