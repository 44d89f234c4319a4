/*
 * Builds argument strings for mapping and unmapping a network drive and passes them to runner
 * objects that execute them as tasks. Each runner reports an F# Result that is either Unit or an
 * error message. Mapping takes the drive's first character and rejects double quotes in the share
 * path or credentials. It then assembles the share, optional quoted user and password, and a
 * trailing /y. Querying mapped disks runs a query object built over this provider on the thread
 * pool.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.DriveMapping;
using Morph.Server.FSLogic.Models.ServerSettings;
using Microsoft.FSharp.Core;
using Ply;
using static App.Connectors.ComparisonHelpers;
using static Microsoft.FSharp.Core.PrintfModule;

namespace Morph.Server.FSLogic.DriveMapping
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class NetworkDriveMapperProvider : INetworkDriveMapperProvider
    {
        internal IFileSystem fileSystem;

        public Task<FSharpResult<Unit, string>> MapDriveAsync(string drive, string resourceUnc,
            NetworkDriveAuthentication authentication, CancellationToken cancellationToken)
        {
            // Only the first character is used, so "z:" and "zebra" both give 'z'. A null or empty
            // drive throws with the "Wrong drive" message rather than returning an Error result.
            var chosenDrive = drive != null && drive.Length > 0 ? drive[0] : PrintFormatToStringThenFail<FSharpFunc<string, char>, char>(new PrintfFormat<FSharpFunc<string, char>, Unit, string, char, string>(@"Wrong drive %s")).Invoke(drive);
            var credentials = authentication as NetworkDriveAuthentication.UserCredentials;
            // Every argument is wrapped in double quotes, so a quote inside a value would end its
            // quoted argument early. The check returns a completed Error task before any command
            // is built or run.
            if (ContainsQuote(resourceUnc) || (credentials != null && (ContainsQuote(credentials._user) || ContainsQuote(credentials._password))))
            {
                return Task.FromResult(FSharpResult<Unit, string>.NewError("Drive mapping arguments must not contain double quotes"));
            }

            var useCommandFormat = PrintFormatToStringThen<FSharpFunc<char, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<char, FSharpFunc<string, string>>, Unit, string, string, Tuple<char, string>>(@"use %c: ""%s"" "));
            // The ref cell lets later steps append to the same string. For example, 'Z' and
            // \\host\share give use Z: "\\host\share" with a trailing space, which separates it
            // from the credentials.
            FSharpRef<string> args = new FSharpRef<string>(FSharpFunc<char, string>.InvokeFast<string>(new UseDriveCommandBuilder(useCommandFormat), chosenDrive, resourceUnc));
            if (credentials != null)
            {
                string user = credentials._user;
                string password = credentials._password;
                // The password is quoted as well, so a password containing spaces stays a single
                // argument to the command.
                var credentialsFormat = PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>(@" /user:""%s"" ""%s"""));
                args.contents = args.contents + FSharpFunc<string, string>.InvokeFast<string>(new UserCredentialsArgsBuilder(credentialsFormat), user, password);
            }

            // /y is appended last so that it follows any credentials, e.g. use Z: "\\host\share"
            // /user:"u" "p" /y.
            args.contents = PrintFormatToStringThen<FSharpFunc<string, string>>(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(@"%s /y")).Invoke(args.contents);
            return TplPrimitives.runAsTask<FSharpResult<Unit, string>>(new MapDriveRunner(cancellationToken, args));
        }

        public Task<FSharpResult<Unit, string>> UnmapDriveAsync(string drive, CancellationToken cancellationToken)
        {
            // Unlike mapping, there is no quote check here, because only the drive character
            // enters the command.
            var chosenDrive = drive != null && drive.Length > 0 ? drive[0] : PrintFormatToStringThenFail<FSharpFunc<string, char>, char>(new PrintfFormat<FSharpFunc<string, char>, Unit, string, char, string>(@"Wrong drive %s")).Invoke(drive);
            // For example, "z:" gives use z: /delete /y, with the letter's case kept as passed.
            string arguments = PrintFormatToStringThen<FSharpFunc<char, string>>(new PrintfFormat<FSharpFunc<char, string>, Unit, string, string, char>(@"use %c: /delete /y")).Invoke(chosenDrive);
            return TplPrimitives.runAsTask<FSharpResult<Unit, string>>(new UnmapDriveRunner(cancellationToken, arguments));
        }

        public Task<List<SystemMappedNetworkDrive>> QueryMappedDisksAsync(CancellationToken _cancellationToken)
        {
            // The query receives this provider and runs on a thread-pool thread.
            return Task.Run<List<SystemMappedNetworkDrive>>(new Func<List<SystemMappedNetworkDrive>>(new MappedDisksQuery(this).Invoke));
        }

        /// <summary>
        /// A null, empty or whitespace-only drive throws ArgumentException. Otherwise only the
        /// first character is kept, upper-cased, with a colon added, so "z:\" gives "Z:".
        /// </summary>
        internal string normalizeDriveLetter(string drive)
        {
            if (string.IsNullOrWhiteSpace(drive))
            {
                throw new ArgumentException("drive is empty", "drive");
            }

            return drive[0].ToString().ToUpperInvariant() + ":";
        }

        private static bool ContainsQuote(string value)
        {
            // A null value counts as containing no quote, so null credentials pass the check.
            return value != null && value.IndexOf('"') >= 0;
        }
    }
}
