/*
 * Fetches a host's MQ password from the password client, under the key MQ_PASSWORD_ followed by
 * the host name.
 */
using System.Security;

namespace Pegasus.Common.Constants
{
    public static class MqConstants
    {
        public static SecureString Password(string host, PasswordManagementClient.PasswordManagementClient client)
        {
            return client.GetPassword($"MQ_PASSWORD_{host}");
        }
    }
}
