using System;
using System.Text;
using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;

namespace Morph.Engine.Licensing
{
    /// <summary>
    /// Texts and project errors for the licence errors of the engine's licence check, as the
    /// licensing service, the desktop and morph-cmd report them.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class LicensingHelpers
    {
        /// <summary>
        /// One line saying why there is no licence.
        /// </summary>
        public static string GetErrorMessage(LicenseError error)
        {
            switch (error)
            {
                case LicenseError.LicenseInternalError _:
                    return "The licence could not be checked.";
                case LicenseError.LicenseKeyError keyError:
                    return GetKeyErrorMessage(keyError.Item1);
                case LicenseError.LicenseTokenError _:
                    return "The licence could not be obtained from the server.";
                case LicenseError.LicenseValidationError validationError:
                    return GetValidationErrorMessage(validationError.Item1);
                default:
                    return "The application is not activated by a license key.";
            }
        }

        /// <summary>
        /// What stands behind the message: the cause, the key file, the customer of the key and the
        /// environment the licence was checked in.
        /// </summary>
        public static string GetErrorDetails(LicenseError error, EnvironmentInfo environment)
        {
            var details = new StringBuilder();
            switch (error)
            {
                case LicenseError.LicenseInternalError internalError:
                    details.AppendLine("Cause: " + internalError.Item.Message);
                    break;
                case LicenseError.LicenseKeyError keyError:
                    details.AppendLine("Key file: " + keyError.Item2);
                    if (keyError.Item1 is KeyError.NotAccessible notAccessible)
                    {
                        details.AppendLine("Cause: " + notAccessible.Item.Message);
                    }
                    else if (keyError.Item1 is KeyError.Unreadable unreadable)
                    {
                        details.AppendLine("Cause: " + unreadable.Item.Message);
                    }
                    break;
                case LicenseError.LicenseTokenError tokenError:
                    details.AppendLine("Cause: " + tokenError.Item);
                    break;
                case LicenseError.LicenseValidationError validationError:
                    if (validationError.Item3 != null)
                    {
                        details.AppendLine("Key file: " + validationError.Item3.Value);
                    }
                    if (validationError.Item2 != null)
                    {
                        details.AppendLine("Customer: " + validationError.Item2.Name + " (" + validationError.Item2.Number + ")");
                    }
                    break;
            }
            details.Append("Environment: " + DescribeEnvironment(environment));
            return details.ToString();
        }

        /// <summary>
        /// The licence error as a project error: a key file error or a key that does not hold for
        /// this environment is a licence key error naming the key file; any other is a licence
        /// restriction.
        /// </summary>
        public static Morph.CSContracts.Errors.Error GetLicenseError(LicenseError error, EnvironmentInfo environment)
        {
            string message = GetErrorMessage(error);
            string details = GetErrorDetails(error, environment);
            switch (error)
            {
                case LicenseError.LicenseKeyError keyError:
                    return new Morph.CSContracts.Errors.LicenseKeyError(message, details, keyError.Item2 ?? string.Empty);
                case LicenseError.LicenseValidationError validationError:
                    return new Morph.CSContracts.Errors.LicenseValidationError(message, details, validationError.Item3 != null ? validationError.Item3.Value : string.Empty);
                default:
                    return new Morph.CSContracts.Errors.LicenseRestrictionError(message + Environment.NewLine + details, string.Empty);
            }
        }

        private static string GetKeyErrorMessage(KeyError keyError)
        {
            if (keyError.IsMissing)
            {
                return "The licence key file does not exist.";
            }
            if (keyError.IsNotAccessible)
            {
                return "The licence key file cannot be read.";
            }
            if (keyError.IsWrongExtension)
            {
                return "The licence key file has a wrong extension.";
            }
            if (keyError.IsUnreadable)
            {
                return "The licence key file does not hold a readable licence key.";
            }
            return "The licence key is not valid.";
        }

        private static string GetValidationErrorMessage(ValidationError validationError)
        {
            switch (validationError)
            {
                case ValidationError.InvalidVersion invalidVersion:
                    return "The licence key is not valid for this version (" + invalidVersion.Item + ").";
                case ValidationError.PhysicalMemoryUnknown _:
                    return "The physical memory of this computer could not be read for the licence check.";
                case ValidationError.MemoryLimitExceeded limit:
                    return "The licence allows " + limit.Item.MemoryLimit + " GB of memory; this computer has " + limit.Item.PhysicalMemory + " GB.";
                case ValidationError.ExpiredAndMemoryLimitExceeded limit:
                    return "The licence key has expired, and it allows " + limit.Item.MemoryLimit + " GB of memory; this computer has " + limit.Item.PhysicalMemory + " GB.";
            }
            if (validationError.IsTokenNotStarted)
            {
                return "The licence is not valid yet.";
            }
            if (validationError.IsTokenExpired || validationError.IsExpired)
            {
                return "The licence has expired.";
            }
            if (validationError.IsAccountMissing)
            {
                return "The licence key is not issued for this account or computer.";
            }
            if (validationError.IsDemoKeyOverused)
            {
                return "The demo licence key has been used on too many accounts.";
            }
            return "The licence key is not valid.";
        }

        private static string DescribeEnvironment(EnvironmentInfo environment)
        {
            switch (environment)
            {
                case EnvironmentInfo.Desktop desktop:
                    return "desktop, account " + desktop.Item.DomainName + "\\" + desktop.Item.AccountName + ", version " + desktop.Item.AppVersion;
                case EnvironmentInfo.CommandLine commandLine:
                    return "command line, machine " + commandLine.Item.MachineName;
                case EnvironmentInfo.Server server:
                    return "server, machine " + server.Item.MachineName;
                default:
                    return environment?.ToString() ?? string.Empty;
            }
        }

        /// <summary>
        /// The customer a licence was issued to; null for a free licence that stands in for a missing or faulty one
        /// and for a licence error.
        /// </summary>
        public static CustomerInfo GetCustomerInfo(LicenseResultForClients licenseResult)
        {
            return licenseResult is LicenseResultForClients.License license ? license.Item.CustomerInfo : null;
        }

        /// <summary>
        /// The day a licence runs out: the expiry of a Professional or server licence, or the date a command-line
        /// licence is restricted to; none for a free or Plus licence (a Plus licence is bound to a version), a
        /// version-restricted command-line licence, a fallback free licence or an error.
        /// </summary>
        public static FSharpOption<DateTime> GetExpirationDate(LicenseResultForClients licenseResult)
        {
            if (licenseResult is not LicenseResultForClients.License license)
            {
                return FSharpOption<DateTime>.None;
            }
            switch (license.Item.LicenseDetails)
            {
                case LicenseDetails.Professional professional:
                    return FSharpOption<DateTime>.Some(professional.Item);
                case LicenseDetails.ServerBasic basic:
                    return FSharpOption<DateTime>.Some(basic.Item);
                case LicenseDetails.ServerEnterprise enterprise:
                    return FSharpOption<DateTime>.Some(enterprise.Item);
                case LicenseDetails.ServerForTeams teams:
                    return FSharpOption<DateTime>.Some(teams.Item);
                case LicenseDetails.CommandLine { Item: CommandLineWorkerRestriction.ExpirtationDate date }:
                    return FSharpOption<DateTime>.Some(date.Item);
                default:
                    return FSharpOption<DateTime>.None;
            }
        }
    }
}
