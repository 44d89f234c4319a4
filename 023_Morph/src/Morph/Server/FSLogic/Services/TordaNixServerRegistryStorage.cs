/*
 * Reads and rewrites registry state held in the file at registryFilePath through RegistryFile, and
 * lets no failure escape. Errors are logged through pipe with the path; a failed read then returns
 * defaults, and a failed update is dropped. An update reads the current values, applies the
 * caller's function to them and saves the result.
 */
namespace Morph.Server.FSLogic.Services
{
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Quotations;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
[Serializable]
[global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
public class TordaNixServerRegistryStorage : ITordaNixServerRegistryStorage
{
    internal IEventBusPipe<TordaNixServerRegistryStorage> pipe;

    internal string registryFilePath;

    public RegistryValues ReadRegistryValues()
    {
        RegistryValues result;
        try
        {
            result = RegistryFile.Read(registryFilePath);
        }
        catch (Exception val)
        {
            // Non-Exception throw objects arrive wrapped, so unwrapping logs the thrown value
            // itself.
            Exception error = val is RuntimeWrappedException wrapped ? (Exception)wrapped.WrappedException : val;
            string message = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, string>("Unable to read registry state from '%s%P()'.", new object[] { registryFilePath }, null));
            pipe.LogException(error, message);
            // A read failure therefore looks like default state to callers.
            result = RegistryValues.Default();
        }

        return result;
    }

    public void UpdateRegistryValues(FSharpFunc<RegistryValues, RegistryValues> update)
    {
        try
        {
            string registryFilePath = this.registryFilePath;
            // If reading or the update function throws, Save is never reached.
            RegistryFile.Save(registryFilePath, update.Invoke(RegistryFile.Read(registryFilePath)));
        }
        catch (Exception val)
        {
            Exception error = val is RuntimeWrappedException wrapped ? (Exception)wrapped.WrappedException : val;
            string message = PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, string>("Unable to update registry state in '%s%P()'.", new object[] { registryFilePath }, null));
            // The exception is not rethrown, so the caller gets no signal that the update was
            // lost.
            pipe.LogException(error, message);
        }
    }
}
}
