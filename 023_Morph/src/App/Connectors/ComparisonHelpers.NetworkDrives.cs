using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.DriveMapping;
using Morph.Server.FSLogic.Models.DriveMapping;
using Ply;

namespace App.Connectors
{
    /// <summary>
    /// The closures NetworkDriveMapperProvider runs: the two argument formatters of the net use
    /// command line, the runners of net use (map and delete), and the query of the network drives
    /// the system has mapped.
    /// </summary>
    internal static partial class ComparisonHelpers
    {
        [Serializable]
        internal sealed class UseDriveCommandBuilder : FSharpFunc<char, FSharpFunc<string, string>>
        {
            public FSharpFunc<char, FSharpFunc<string, string>> format;

            internal UseDriveCommandBuilder(FSharpFunc<char, FSharpFunc<string, string>> format)
            {
                this.format = format;
            }

            public override FSharpFunc<string, string> Invoke(char drive)
            {
                return format.Invoke(drive);
            }
        }

        [Serializable]
        internal sealed class UserCredentialsArgsBuilder : FSharpFunc<string, FSharpFunc<string, string>>
        {
            public FSharpFunc<string, FSharpFunc<string, string>> format;

            internal UserCredentialsArgsBuilder(FSharpFunc<string, FSharpFunc<string, string>> format)
            {
                this.format = format;
            }

            public override FSharpFunc<string, string> Invoke(string user)
            {
                return format.Invoke(user);
            }
        }

        /// <summary>
        /// Runs net use with the map arguments built by MapDriveAsync.
        /// </summary>
        [Serializable]
        internal sealed class MapDriveRunner : FSharpFunc<Unit, Ply<FSharpResult<Unit, string>>>
        {
            public CancellationToken cancellationToken;
            public FSharpRef<string> args;

            internal MapDriveRunner(CancellationToken cancellationToken, FSharpRef<string> args)
            {
                this.cancellationToken = cancellationToken;
                this.args = args;
            }

            public override Ply<FSharpResult<Unit, string>> Invoke(Unit unitVar)
            {
                return AwaitNetCommand(RunNetCommandAsync(args.contents, cancellationToken));
            }
        }

        /// <summary>
        /// Runs net use with the delete arguments built by UnmapDriveAsync.
        /// </summary>
        [Serializable]
        internal sealed class UnmapDriveRunner : FSharpFunc<Unit, Ply<FSharpResult<Unit, string>>>
        {
            public CancellationToken cancellationToken;
            public string arguments;

            internal UnmapDriveRunner(CancellationToken cancellationToken, string arguments)
            {
                this.cancellationToken = cancellationToken;
                this.arguments = arguments;
            }

            public override Ply<FSharpResult<Unit, string>> Invoke(Unit unitVar)
            {
                return AwaitNetCommand(RunNetCommandAsync(arguments, cancellationToken));
            }
        }

        /// <summary>
        /// The network drives of the provider's file system, each with the UNC path of the share the
        /// system has it connected to, the drive letter normalized ("Z:").
        /// </summary>
        [Serializable]
        internal sealed class MappedDisksQuery
        {
            public NetworkDriveMapperProvider @this;

            internal MappedDisksQuery(NetworkDriveMapperProvider @this)
            {
                this.@this = @this;
            }

            public List<SystemMappedNetworkDrive> Invoke()
            {
                List<SystemMappedNetworkDrive> drives = new List<SystemMappedNetworkDrive>();
                foreach (var driveInfo in @this.fileSystem.DriveInfo.GetDrives())
                {
                    if (driveInfo.DriveType != DriveType.Network)
                    {
                        continue;
                    }
                    string drive = @this.normalizeDriveLetter(driveInfo.Name);
                    drives.Add(new SystemMappedNetworkDrive(drive, GetConnection(drive)));
                }
                return drives;
            }
        }

        [Serializable]
        internal sealed class AwaitedNetCommand : FSharpFunc<Unit, Ply<FSharpResult<Unit, string>>>
        {
            public TaskAwaiter<FSharpResult<Unit, string>> awaiter;

            internal AwaitedNetCommand(TaskAwaiter<FSharpResult<Unit, string>> awaiter)
            {
                this.awaiter = awaiter;
            }

            public override Ply<FSharpResult<Unit, string>> Invoke(Unit unitVar)
            {
                return new Ply<FSharpResult<Unit, string>>(awaiter.GetResult());
            }
        }

        internal static Ply<FSharpResult<Unit, string>> AwaitNetCommand(Task<FSharpResult<Unit, string>> task)
        {
            TaskAwaiter<FSharpResult<Unit, string>> awaiter = task.GetAwaiter();
            if (awaiter.IsCompleted)
            {
                return new Ply<FSharpResult<Unit, string>>(awaiter.GetResult());
            }
            return TplPrimitives.Binder<FSharpResult<Unit, string>>.Await<TaskAwaiter<FSharpResult<Unit, string>>, FSharpResult<Unit, string>>(ref awaiter, new AwaitedNetCommand(awaiter));
        }

        /// <summary>
        /// Runs the system's net command: Ok when it exits with 0, otherwise an Error with what it
        /// wrote (its error output first). A command that cannot be started is an Error as well.
        /// </summary>
        internal static async Task<FSharpResult<Unit, string>> RunNetCommandAsync(string arguments, CancellationToken cancellationToken)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("net", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            Process process;
            try
            {
                process = Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                return FSharpResult<Unit, string>.NewError(ex.Message);
            }
            using (process)
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> error = process.StandardError.ReadToEndAsync();
                await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
                string errorText = (await error.ConfigureAwait(false)).Trim();
                string outputText = (await output.ConfigureAwait(false)).Trim();
                if (process.ExitCode == 0)
                {
                    return FSharpResult<Unit, string>.NewOk(null);
                }
                return FSharpResult<Unit, string>.NewError(errorText.Length > 0 ? errorText : outputText);
            }
        }

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// The UNC path the system has the drive ("Z:") connected to.
        /// </summary>
        internal static string GetConnection(string drive)
        {
            int length = 1024;
            StringBuilder remoteName = new StringBuilder(length);
            int result = WNetGetConnection(drive, remoteName, ref length);
            if (result != 0)
            {
                throw new System.ComponentModel.Win32Exception(result);
            }
            return remoteName.ToString();
        }
    }
}
