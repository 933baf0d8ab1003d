/*
 * Applies the authentication settings in a Config to a Qlik Engine location before it is used.
 * SetupAsync sets the virtual proxy path and chooses NTLM, static header or Personal Edition from
 * ConnectionType. Setup takes the next number from a shared user counter, builds a user name from
 * it when none is given, and blocks until SetupAsync has finished.
 */
namespace SDKExerciserService.Driver.Workers
{
    using System;
    using System.Net;
    using System.Threading.Tasks;

    using Qlik.Engine;

    public static class Connection
    {
        /// <summary>
        /// Resolves the connection depending on the configuration setup
        /// </summary>
        public static async Task SetupAsync(ILocation location, Config config, string username = "")
        {
            // A null prefix becomes an empty path.
            location.VirtualProxyPath = config.VirtualProxyPrefix ?? string.Empty;

            switch (config.ConnectionType)
            {
                case Config.ConnectionTypes.NTLM:
                    // Certificate validation is on unless untrusted certificates are allowed.
                    await location.AsNtlmUserViaProxyAsync(config.SSL, (NetworkCredential)null, !config.AllowUntrustedCertificate).ConfigureAwait(false);
                    break;
                case Config.ConnectionTypes.Header:
                    // Never reached through Setup, which always passes at least "_" followed by a
                    // number.
                    if(String.IsNullOrWhiteSpace(username))
                    {
                        throw new Exception("No username provided for header authentication");
                    }
                    // When HeaderName is blank, the header "X-Qlik-User" is used.
                    await location.AsStaticHeaderUserViaProxyAsync(username,
                            string.IsNullOrWhiteSpace(config.HeaderName) ? "X-Qlik-User" : config.HeaderName, config.SSL, !config.AllowUntrustedCertificate)
                        .ConfigureAwait(false);
                    break;
                case Config.ConnectionTypes.Personal:
                    await location.AsDirectConnectionToPersonalEditionAsync().ConfigureAwait(false);
                    break;
                default:
                    // Reached only for a ConnectionType integer outside the declared members, for
                    // example 5 read from JSON.
                    throw new ArgumentOutOfRangeException($"Illegal  connection type<{config.ConnectionType}>");

            }
        }

        /// <summary>
        /// Sets up the connection for the next user number, named from the virtual proxy prefix
        /// unless a username is given, and returns that number
        /// </summary>
        public static int Setup(ILocation location, Config config, string username = "")
        {
            // The number is taken before connecting, so it is used up even if the setup below
            // throws.
            var userId = Logging.GlobalValues.IncrementUserCounter();
            // Prefix "proxy" and number 3 give "proxy_3"; a null prefix gives "_3". Wait wraps any
            // failure in an AggregateException.
            SetupAsync(location, config, string.IsNullOrWhiteSpace(username) ? $"{config.VirtualProxyPrefix}_{userId}" : username).Wait();
            return userId;
        }

    }
}
