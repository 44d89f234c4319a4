using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Principal;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// Helper class for registering Service Principal Names (SPNs) required for Kerberos/Negotiate authentication
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class KerberosHelper
    {
        /// <summary>
        /// Checks if the computer is domain-joined (Kerberos/Negotiate only works in domain environments)
        /// </summary>
        /// <returns>True if computer is domain-joined, false otherwise</returns>
        public static bool IsDomainJoined()
        {
            // A process running under a local or workgroup account reports the machine name as its
            // domain. This check therefore reflects the current process account.
            return !string.Equals(Environment.UserDomainName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets all DNS names that should have SPNs registered (configured host + NetBIOS name + FQDN)
        /// </summary>
        /// <param name="configuredServerHost">Configured server host from settings (can be IP address)</param>
        /// <returns>Array of unique DNS names to register SPNs for</returns>
        private static string[] GetDnsNamesForSPNs(string configuredServerHost)
        {
            // The set ignores case, so "SRV" and "srv" yield one entry. If DNS lookup fails, only
            // the configured host and the NetBIOS name remain.
            var dnsNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Add configured host from settings (might be IP or hostname)
            if (!string.IsNullOrWhiteSpace(configuredServerHost))
            {
                dnsNames.Add(configuredServerHost);
            }

            // Add NetBIOS name (without domain)
            dnsNames.Add(Environment.MachineName);

            // Try to get FQDN
            try
            {
                var hostEntry = System.Net.Dns.GetHostEntry(Environment.MachineName);
                if (!string.IsNullOrEmpty(hostEntry.HostName))
                {
                    dnsNames.Add(hostEntry.HostName);
                }
            }
            catch
            {
                // Ignore DNS resolution errors
            }

            return dnsNames.ToArray();
        }

        /// <summary>
        /// Determines the correct account to register SPNs on based on the service account
        /// For LocalService -> no registration needed
        /// For NetworkService/LocalSystem -> register on computer account (MACHINENAME$)
        /// For other accounts -> register on the account itself
        /// </summary>
        /// <param name="serviceAccount">Service account name</param>
        /// <returns>Account to register SPNs on, or null if registration not needed/possible</returns>
        public static string GetSpnRegistrationAccount(string serviceAccount)
        {
            try
            {
                // Try to get the SecurityIdentifier to check for well-known accounts
                var account = new NTAccount(serviceAccount);
                // Translate throws for an unknown account. The catch then returns null, which
                // callers cannot tell apart from LocalService.
                var sid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));

                // LocalService cannot use Kerberos - uses anonymous authentication
                if (sid.IsWellKnown(WellKnownSidType.LocalServiceSid))
                {
                    return null; // Kerberos not supported
                }

                // NetworkService and LocalSystem need SPNs registered on computer account
                if (sid.IsWellKnown(WellKnownSidType.NetworkServiceSid) || 
                    sid.IsWellKnown(WellKnownSidType.LocalSystemSid))
                {
                    var domainName = Environment.UserDomainName;
                    var machineName = Environment.MachineName;
                    
                    // The computer account is named with a trailing '$', for example DOMAIN\SRV$
                    // or, outside a domain, SRV$.
                    return IsDomainJoined() ? $"{domainName}\\{machineName}$" : $"{machineName}$";
                }

                // Regular account (domain or local) - register on itself
                return serviceAccount;
            }
            catch
            {
                // If we can't determine, return null
                return null;
            }
        }

        /// <summary>
        /// Registers all required Service Principal Names (SPNs) for the service account to enable Kerberos authentication
        /// </summary>
        /// <param name="serverPort">Server port number</param>
        /// <param name="serviceAccount">Service account name</param>
        /// <param name="configuredServerHost">Configured server host from settings</param>
        /// <param name="logInfo">Logging function for info messages</param>
        /// <param name="logWarning">Logging function for warning messages</param>
        public static void RegisterSPNs(int serverPort, string serviceAccount, string configuredServerHost, Action<string> logInfo, Action<string> logWarning)
        {
            // No exception escapes. Failures are only logged through logWarning, and a failed SPN
            // does not stop the rest.
            try
            {
                logInfo($"Checking SPN requirements for account: {serviceAccount}");

                // Check if we're domain-joined
                if (!IsDomainJoined())
                {
                    logInfo("Computer is not domain-joined. Kerberos/SPNs are not required for workgroup mode.");
                    return;
                }

                // Determine the correct account to register SPNs on
                var spnRegistrationAccount = GetSpnRegistrationAccount(serviceAccount);
                
                if (string.IsNullOrEmpty(spnRegistrationAccount))
                {
                    logInfo($"Service account {serviceAccount} does not support Kerberos (presents anonymous credentials)");
                    return;
                }
                
                logInfo($"Will register SPNs on account: {spnRegistrationAccount}");

                // Get all DNS names to register SPNs for
                var dnsNames = GetDnsNamesForSPNs(configuredServerHost);
                logInfo($"DNS names for SPNs: {string.Join(", ", dnsNames)}");
                
                // Each name gets two SPNs. For example, host "srv" with port 8080 gives HTTP/srv
                // and HTTP/srv:8080.
                foreach (var dnsName in dnsNames)
                {
                    // SPN format: HTTP/hostname
                    var httpSPN = $"HTTP/{dnsName}";
                    RegisterSingleSPN(httpSPN, spnRegistrationAccount, logInfo, logWarning);
                    
                    // Also register with port number explicitly
                    var httpSPNWithPort = $"HTTP/{dnsName}:{serverPort}";
                    RegisterSingleSPN(httpSPNWithPort, spnRegistrationAccount, logInfo, logWarning);
                }

                logInfo("SPN registration complete");
            }
            catch (Exception ex)
            {
                logWarning($"Error during SPN registration: {ex.Message}");
            }
        }

        /// <summary>
        /// Registers a single SPN using setspn.exe
        /// </summary>
        /// <param name="spn">Service Principal Name to register</param>
        /// <param name="serviceAccount">Service account name</param>
        /// <param name="logInfo">Logging function for info messages</param>
        /// <param name="logWarning">Logging function for warning messages</param>
        private static bool RegisterSingleSPN(string spn, string serviceAccount, Action<string> logInfo, Action<string> logWarning)
        {
            try
            {
                logInfo($"Registering SPN: {spn} for {serviceAccount}");

                // The SPN is passed unquoted, so whitespace would split it into extra arguments.
                // The account is quoted, so it may not contain '"' or end with '\', which would
                // escape the closing quote.
                if (!IsSafeArgument(spn) || spn.Any(char.IsWhiteSpace) || !IsSafeArgument(serviceAccount))
                {
                    logWarning($"Failed to register SPN {spn}: invalid characters");
                    return false;
                }

                // setspn.exe -S spn account
                var arguments = $"-S {spn} \"{serviceAccount}\"";
                
                var result = ProcessHelper.ExcecuteProcessHidden("setspn.exe", arguments, Environment.SystemDirectory);

                if (result.Succeed)
                {
                    logInfo($"Successfully registered SPN: {spn}");
                    return true;
                }
                else
                {
                    // SPN might already exist, check the output
                    if (result.StandartOutput.Contains("Duplicate SPN found", StringComparison.OrdinalIgnoreCase) ||
                        result.StandartOutput.Contains("already registered", StringComparison.OrdinalIgnoreCase))
                    {
                        logInfo($"SPN already exists: {spn}");
                        return true; // This is OK - SPN already registered
                    }

                    logWarning($"Failed to register SPN {spn}: {result.StandartOutput}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                logWarning($"Exception registering SPN {spn}: {ex.Message}");
                return false;
            }
        }

        private static bool IsSafeArgument(string value)
        {
            return !string.IsNullOrEmpty(value) && value.IndexOf('"') < 0 && !value.EndsWith("\\", StringComparison.Ordinal);
        }

        /// <summary>
        /// Queries existing SPNs for the service account
        /// </summary>
        /// <param name="serviceAccount">Service account name</param>
        /// <returns>Array of registered SPNs</returns>
        public static string[] QueryExistingSPNs(string serviceAccount)
        {
            try
            {
                // Determine the correct account to query SPNs from
                var spnRegistrationAccount = GetSpnRegistrationAccount(serviceAccount);
                
                // An empty array is also returned on any failure. Cleanup then removes nothing.
                if (string.IsNullOrEmpty(spnRegistrationAccount) || !IsSafeArgument(spnRegistrationAccount))
                {
                    return Array.Empty<string>(); // No SPNs registered for this account type
                }
                
                // setspn.exe -L account
                var result = ProcessHelper.ExcecuteProcessHidden("setspn.exe", $"-L \"{spnRegistrationAccount}\"", Environment.SystemDirectory);

                if (result.Succeed)
                {
                    // Parse output - SPNs are listed with the HTTP/ prefix
                    return result.StandartOutput
                        .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(line => line.Trim())
                        .Where(line => line.StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase))
                        .ToArray();
                }
            }
            catch
            {
                // Ignore errors in querying - this is not critical
            }

            return Array.Empty<string>();
        }

        /// <summary>
        /// Cleans up old SPNs that no longer match the current configuration
        /// </summary>
        /// <param name="serviceAccount">Service account name</param>
        /// <param name="currentDnsNames">Current DNS names that should have SPNs</param>
        /// <param name="serverPort">Server port number</param>
        /// <param name="logInfo">Logging function for info messages</param>
        /// <param name="logWarning">Logging function for warning messages</param>
        public static void CleanupOldSPNs(string serviceAccount, string[] currentDnsNames, int serverPort, Action<string> logInfo, Action<string> logWarning)
        {
            try
            {
                var spnRegistrationAccount = GetSpnRegistrationAccount(serviceAccount);
                if (string.IsNullOrEmpty(spnRegistrationAccount))
                {
                    return; // Nothing to cleanup for LocalService etc
                }
                
                // Build set of SPNs that should exist
                var expectedSPNs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var dnsName in currentDnsNames)
                {
                    expectedSPNs.Add($"HTTP/{dnsName}");
                    expectedSPNs.Add($"HTTP/{dnsName}:{serverPort}");
                }

                // Query existing SPNs
                var existingSPNs = QueryExistingSPNs(serviceAccount);
                
                logInfo($"Found {existingSPNs.Length} existing HTTP SPNs");

                // Find SPNs that should not exist (old hostnames/IPs)
                foreach (var existingSPN in existingSPNs)
                {
                    // The comparison ignores case, matching the case-insensitive name set used at
                    // registration.
                    if (!expectedSPNs.Contains(existingSPN))
                    {
                        logInfo($"Removing obsolete SPN: {existingSPN}");

                        if (!IsSafeArgument(existingSPN) || existingSPN.Any(char.IsWhiteSpace) || !IsSafeArgument(spnRegistrationAccount))
                        {
                            logWarning($"Failed to remove SPN {existingSPN}: invalid characters");
                            continue;
                        }
                        
                        var result = ProcessHelper.ExcecuteProcessHidden("setspn.exe", $"-D {existingSPN} \"{spnRegistrationAccount}\"", Environment.SystemDirectory);

                        if (result.Succeed)
                        {
                            logInfo($"Successfully removed SPN: {existingSPN}");
                        }
                        else
                        {
                            logWarning($"Failed to remove SPN {existingSPN}: {result.StandartOutput}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logWarning($"Error during SPN cleanup: {ex.Message}");
            }
        }
    }
}
