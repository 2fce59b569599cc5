// Stand-in for the client of the password management service, which is not on this machine: it
// reads each password from the environment variable named by its key.
using System;
using System.Net;
using System.Security;

namespace PasswordManagementClient
{
    public class PasswordManagementClient : IDisposable
    {
        public SecureString GetPassword(string key)
        {
            var password = Environment.GetEnvironmentVariable(key)
                ?? throw new InvalidOperationException($"No password is stored under {key}.");
            return new NetworkCredential(string.Empty, password).SecurePassword;
        }

        public void Dispose()
        {
        }
    }
}
