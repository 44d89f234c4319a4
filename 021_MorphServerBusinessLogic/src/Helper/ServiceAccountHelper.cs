using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// Service Account Helper class
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class ServiceAccountHelper
    {
        /// <summary>
        /// Returns the account name under which the specified service is configured to run
        /// Uses sc.exe qc command to query service configuration
        /// </summary>
        /// <param name="serviceId"></param>
        /// <returns>Service account name or null if failed to determine</returns>
        public static string QueryServiceAccount(string serviceId)
        {
            if (string.IsNullOrWhiteSpace(serviceId))
            {
                return null;
            }

            // A double quote would close the quoting around the argument and let the rest be read
            // as extra sc.exe arguments, so such ids are turned away before any process starts.
            if (serviceId.IndexOf('"') >= 0)
            {
                return null;
            }

            try
            {
                // Running from the system directory with a bare "sc.exe" makes the tool resolve
                // from there. A null timeout is passed through to ProcessHelper as it stands.
                var processResult = ProcessHelper.ExcecuteProcessHidden("sc.exe", $"qc \"{serviceId}\"", Environment.SystemDirectory, default(TimeSpan?));
                if (!processResult.Succeed)
                {
                    return null;
                }

                // Output format of sc.exe qc example:
                // [SC] QueryServiceConfig SUCCESS
                //
                // SERVICE_NAME: morphserver
                //         TYPE               : 10  WIN32_OWN_PROCESS
                //         START_TYPE         : 2   AUTO_START
                //         ERROR_CONTROL      : 0   IGNORE
                //         BINARY_PATH_NAME   : "C:\Program Files\Morph\Server\Morph.Server.CLI.exe"
                //         LOAD_ORDER_GROUP   :
                //         TAG                : 0
                //         DISPLAY_NAME       : Morph Server
                //         DEPENDENCIES       :
                //         SERVICE_START_NAME : .\ServiceUser
                // We need to find the line representing SERVICE_START_NAME and extract its value
                var lines = processResult.StandartOutput.Split(['\n', '\r'], StringSplitOptions.RemoveEmptyEntries);
                // Only the first line naming SERVICE_START_NAME is used; if the tool prints no
                // such line the account is reported as unknown (null).
                var accountLine = lines.FirstOrDefault(l => l.Contains("SERVICE_START_NAME"));
                if (accountLine == null)
                {
                    return null;
                }

                // The split is at the first colon, which follows the field name, so a value that
                // itself holds a colon is kept whole.
                var separatorIndex = accountLine.IndexOf(':');
                // A line that ends at the colon has no value to take, so null is returned rather
                // than an empty name.
                if (separatorIndex < 0 || separatorIndex >= accountLine.Length - 1)
                {
                    return null;
                }

                var account = accountLine.Substring(separatorIndex + 1).Trim();
                return string.IsNullOrWhiteSpace(account) ? null : account;
            }
            catch (Exception)
            {
                // Every failure, including a failing process start, maps to null, the same answer
                // as "could not determine".
                return null;
            }
        }
    }
}
