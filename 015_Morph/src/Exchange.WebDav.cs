/*
 * Turns a license context, which pairs a license source with an environment, into a license result
 * and into the outcome, client and server views of it. EvaluateLicense reads a key file or a token
 * and parses it, mapping file, retrieval and parse failures to license errors. A parsed key-file
 * license is resolved first and then passed to ValidateDemoLicense, which checks demo key use
 * against a storage except in server and command-line environments. ReadServerKeyData reads a
 * signed key only for a server environment, and the two pack getters build on it. EvaluateLicense,
 * ReadServerKeyData and the pack getters catch exceptions and return them as error values.
 */
using System;

using Microsoft.FSharp.Core;
using Morph.Engine.Licensing.Types;

/// <summary>
/// Holds no fields, so all demo-usage state lives in the storage passed in, or in the storage
/// created on each call by EvaluateLicenseWithDefaultStorage.
/// </summary>
static class LicenseChecker
{
    /// <summary>
    /// Missing maps to Missing, and NotAccessible keeps its payload. Any other case becomes
    /// WrongExtension, so a new KeyFileError case would be reported as a wrong extension unless a
    /// branch is added here.
    /// </summary>
    internal static LicenseResult LicenseFromKeyFileError(string keyFileName, Morph.FSContracts.LicensingTypes.KeyFileError fileError) {
        Morph.Engine.Licensing.Types.KeyError keyError;
        Morph.FSContracts.LicensingTypes.KeyFileError error = fileError;
        if (error.IsMissing) {
            keyError = Morph.Engine.Licensing.Types.KeyError.Missing;
        } else  if (error is Morph.FSContracts.LicensingTypes.KeyFileError.NotAccessible) {
            // The cast is made on fileError, which is the same object that was just tested through
            // error.
            var notAccessible = (Morph.FSContracts.LicensingTypes.KeyFileError.NotAccessible) fileError;
            keyError = Morph.Engine.Licensing.Types.KeyError.NewNotAccessible(notAccessible.Item);
        } else {
            keyError = Morph.Engine.Licensing.Types.KeyError.WrongExtension;
        }
        // The key file name travels with the key error, so the reported error can name the file
        // that failed.
        return LicenseResult.NewLicenseError(Morph.Engine.Licensing.Types.LicenseError.NewLicenseKeyError(keyError, keyFileName));
    }

    /// <summary>
    /// Wraps the converted retrieval error as a token error; EvaluateLicense builds the same value
    /// inline for its TokenError branch.
    /// </summary>
    internal static LicenseResult LicenseFromTokenError(Morph.FSContracts.LicensingTypes.TokenRetrievalError error) {
        return LicenseResult.NewLicenseError(Morph.Engine.Licensing.Types.LicenseError.NewLicenseTokenError(Morph.Engine.Licensing.Types.TokenError.FromTokenRetrievalError(error)));
    }

    /// <summary>
    /// Acts only when the incoming result is Licensed and the stored license is active; error
    /// results and inactive licenses are returned unchanged. When it acts, the source is expected
    /// to be a key file, and any other source goes to systemfail with a looked-up message.
    /// </summary>
    internal static LicenseResult ValidateDemoLicense(LicenseStorage.StoredLicense license, Morph.FSContracts.LicensingTypes.LicenseContext context, Morph.Engine.Licensing.Types.IDemoLicenseDataStorage storage, LicenseResult result)
    {
        if ((result is LicenseResult.Licensed) && (license.IsActive))
        {
            Morph.FSContracts.LicensingTypes.EnvironmentInfo environment; Morph.FSContracts.LicensingTypes.LicenseSource source;
            { var item = context.Item; source = item.Item1; environment = item.Item2; }
            if (!(source is Morph.FSContracts.LicensingTypes.LicenseSource.KeyFile))
                return Morph.FSContracts.Helper.systemfail<LicenseResult>
                    (StringLookup.LookupString(-1667712807)); 
            
            var keyFileSource = (Morph.FSContracts.LicensingTypes.LicenseSource.KeyFile) source;
            var keyFile = keyFileSource.Item;
            // Server and CommandLine environments skip the demo check and keep the result. Every
            // other environment hashes the key file and lets DemoLicenseGuard.CheckDemoLicense
            // decide against the storage whether this key may still be used.
            switch (environment) {
                case Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server _:
                    return result;
                case Morph.FSContracts.LicensingTypes.EnvironmentInfo.CommandLine _:
                    return result;
                default: {
                        var keyHash = LicenseMapper.HashKeyFile(keyFile);
                        if (DemoLicenseGuard.CheckDemoLicense(license, keyHash, storage))
                            return result;
                        
                        // Reached only when the guard refuses; the name is passed as Some so the
                        // error can name the file.
                        var keyFileName = keyFile.Item1;
                        // The Licensed result is replaced by a DemoKeyOverused validation error
                        // that carries the license's customer and the key file name.
                        return LicenseResult.NewLicenseError(Morph.Engine.Licensing.Types.LicenseError.NewLicenseValidationError(Morph.Engine.Licensing.Types.ValidationError.DemoKeyOverused, license.Customer, FSharpOption<string>.Some(keyFileName)));
                    }
            }
        }
        else
            return result;
    }

    /// <summary>
    /// Main dispatcher over the source: key file, token, or neither. The whole body runs inside
    /// try, so an exception from parsing, resolving, validating or the demo storage ends up as
    /// LicenseInternalError instead of escaping.
    /// </summary>
    internal static LicenseResult EvaluateLicense(Morph.FSContracts.LicensingTypes.LicenseContext context, Morph.Engine.Licensing.Types.IDemoLicenseDataStorage storage)
    {
        LicenseResult result;
        Morph.FSContracts.LicensingTypes.LicenseSource source;
        { var item = context.Item; source = item.Item1; }
        Morph.FSContracts.LicensingTypes.EnvironmentInfo environment;
        { var item = context.Item; environment = item.Item2; }
        try
        {
            switch (source) {
                case Morph.FSContracts.LicensingTypes.LicenseSource.KeyFile keyFileSource: {
                        var keyFile = keyFileSource.Item;
                        // Anything that is not FileError is cast to KeyData, so the code relies on
                        // KeyFileResult having only those two cases.
                        if (!(keyFile.Item2 is Morph.FSContracts.LicensingTypes.KeyFileResult.FileError)) {
                            var keyData = (Morph.FSContracts.LicensingTypes.KeyFileResult.KeyData) keyFile.Item2;
                            var keyText = keyData.Item;
                            var keyFileName = keyFile.Item1;
                            // The key text is read as a signed license; the FSharpResult tag
                            // decides between the stored license and the exception it failed with.
                            var parsed = SignatureProjections.ReadSignedLicense(keyText);
                            if ((parsed.Tag) == (Microsoft.FSharp.Core.FSharpResult<LicenseStorage.StoredLicense, System.Exception>.Tags.Ok)) {
                                var license = parsed.ResultValue;
                                // Order matters: ResolveLicense builds the base result from
                                // environment, file name and license, and the demo check runs only
                                // if that result is Licensed. For example, an active license in a
                                // non-server, non-command-line environment whose key the guard
                                // refuses becomes DemoKeyOverused.
                                result = LicenseChecker.ValidateDemoLicense(license, context, storage, LicenseMapper.ResolveLicense(environment, keyFileName, license));
                            } else {
                                var error = parsed.ErrorValue;
                                // A parse failure keeps its exception inside KeyError.Unreadable,
                                // together with the file name.
                                result = LicenseResult.NewLicenseError(Morph.Engine.Licensing.Types.LicenseError.NewLicenseKeyError(Morph.Engine.Licensing.Types.KeyError.NewUnreadable(error), keyFileName));
                            }
                        } else {
                            var fileError = (Morph.FSContracts.LicensingTypes.KeyFileResult.FileError) keyFile.Item2;
                            // File errors are mapped through LicenseFromKeyFileError with the file
                            // name from Item1.
                            result = LicenseChecker.LicenseFromKeyFileError(keyFile.Item1, fileError.Item); 
                        }

                        break;
                    }
                case Morph.FSContracts.LicensingTypes.LicenseSource.Token tokenSource: {
                        var tokenResult = tokenSource.Item;
                        // As with key files, anything that is not TokenError is cast to TokenData.
                        if (!(tokenResult is Morph.FSContracts.LicensingTypes.TokenResult.TokenError)) {
                            var tokenData = (Morph.FSContracts.LicensingTypes.TokenResult.TokenData) tokenResult;
                            var tokenText = tokenData.Item;
                            // A parsed token goes straight to ValidateLicenseToken with the
                            // environment; token licenses never pass through the demo check.
                            var parsed = LicenseParser.TryParseLicenseToken(tokenText);
                            if ((parsed.Tag) == (Microsoft.FSharp.Core.FSharpResult<Morph.Engine.Licensing.LicenseToken.LicenseToken, System.Exception>.Tags.Ok))
                                result = LicenseValidator.ValidateLicenseToken(environment, parsed.ResultValue);
                            else {
                                var error = parsed.ErrorValue;
                                // A token that fails to parse becomes a Malformed token error
                                // carrying the parse exception.
                                result = LicenseResult.NewLicenseError(Morph.Engine.Licensing.Types.LicenseError.NewLicenseTokenError(Morph.Engine.Licensing.Types.TokenError.NewMalformed(error)));
                            }
                        } else {
                            var retrievalError = (Morph.FSContracts.LicensingTypes.TokenResult.TokenError) tokenResult;
                            result = LicenseResult.NewLicenseError(Morph.Engine.Licensing.Types.LicenseError.NewLicenseTokenError(Morph.Engine.Licensing.Types.TokenError.FromTokenRetrievalError(retrievalError.Item)));
                        }

                        break;
                    }
                // No license source was given. CommandLine and Server environments get
                // LicenseNotSpecified, and every other environment gets a free license with all
                // seven feature flags false and the last argument null.
                default:
                    switch (environment) {
                        case Morph.FSContracts.LicensingTypes.EnvironmentInfo.CommandLine _:
                            result = LicenseResult.NewLicenseError(Morph.Engine.Licensing.Types.LicenseError.LicenseNotSpecified);
                            break;
                        case Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server _:
                            result = LicenseResult.NewLicenseError(Morph.Engine.Licensing.Types.LicenseError.LicenseNotSpecified);
                            break;
                        default:
                            result = LicenseResult.NewLicensed(Morph.Engine.Licensing.Types.LicenseInfo.FreeLicense(), new LicenseFeatures(false, false, false, false, false, false, false, null)); break;
                    }
                    break;
            }

        }
        catch (Exception exception)
        {
            // When the caught exception is a RuntimeWrappedException, its WrappedException is
            // reported instead of the wrapper; this same unwrapping step appears in every catch
            // block below.
            Exception error; { var wrapped = exception as System.Runtime.CompilerServices.RuntimeWrappedException; error = wrapped != null ? (Exception) wrapped.WrappedException : exception; }
            result = LicenseResult.NewLicenseError(Morph.Engine.Licensing.Types.LicenseError.NewLicenseInternalError(error));
        }
        return result;
    }

    /// <summary>
    /// A new DemoLicenseStorage is created on every call, so callers that need one storage across
    /// several checks should call EvaluateLicense directly.
    /// </summary>
    internal static LicenseResult EvaluateLicenseWithDefaultStorage(Morph.FSContracts.LicensingTypes.LicenseContext context) {
        var storage = new DemoLicenseGuard.DemoLicenseStorage();
        var demoStorage = (Morph.Engine.Licensing.Types.IDemoLicenseDataStorage) storage;
        return LicenseChecker.EvaluateLicense(context, demoStorage);
    }

    /// <summary>
    /// This and the next two getters each run a full evaluation and convert the result using the
    /// environment from context.Item.Item2.
    /// </summary>
    internal static LicenseOutcome GetLicenseInfo(Morph.FSContracts.LicensingTypes.LicenseContext context) {
        return LicenseChecker.EvaluateLicenseWithDefaultStorage(context).ToOutcome(context.Item.Item2);
    }

    internal static Morph.Engine.Licensing.Types.LicenseResultForClients GetLicenseResultForClients(Morph.FSContracts.LicensingTypes.LicenseContext context) {
        return LicenseChecker.EvaluateLicenseWithDefaultStorage(context).ToClientResult(context.Item.Item2);
    }

    internal static Morph.Engine.Licensing.Types.LicenseResultForServer GetLicenseResultForServer(Morph.FSContracts.LicensingTypes.LicenseContext context) {
        return LicenseChecker.EvaluateLicenseWithDefaultStorage(context).ToServerResult(context.Item.Item2);
    }

    /// <summary>
    /// Evaluates once and derives both the outcome and the client result from that single result.
    /// Calling GetLicenseInfo and GetLicenseResultForClients separately would run the evaluation,
    /// and any demo check, twice.
    /// </summary>
    internal static  Tuple<LicenseOutcome, Morph.Engine.Licensing.Types.LicenseResultForClients> EvaluateLicenseForClients(Morph.FSContracts.LicensingTypes.LicenseContext context, Morph.Engine.Licensing.Types.IDemoLicenseDataStorage storage) {
        var result = LicenseChecker.EvaluateLicense(context, storage);
        return Tuple.Create(result.ToOutcome(context.Item.Item2), result.ToClientResult(context.Item.Item2));
    }

    /// <summary>
    /// Checks in order that the source is a key file, that the file was read into key data, and
    /// that the environment is Server. The first two failures share one looked-up message, and a
    /// non-server environment gets a different one. Only the signature is read: neither
    /// ResolveLicense nor the demo check runs here.
    /// </summary>
    internal static  Microsoft.FSharp.Core.FSharpResult<Tuple<Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo, LicenseStorage.StoredLicense>, string> ReadServerKeyData(Morph.FSContracts.LicensingTypes.LicenseContext context) {
        Microsoft.FSharp.Core.FSharpResult<Tuple<Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo, LicenseStorage.StoredLicense>, string> result;
        try
        {
            Morph.FSContracts.LicensingTypes.LicenseSource source;
            { var item = context.Item; source = item.Item1; }
            if (!(source is Morph.FSContracts.LicensingTypes.LicenseSource.KeyFile))
                result = Microsoft.FSharp.Core.FSharpResult<Tuple<Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo, LicenseStorage.StoredLicense>, string>.NewError(StringLookup.LookupString(-1667712972));
            else
            {
                var keyFileSource = (Morph.FSContracts.LicensingTypes.LicenseSource.KeyFile) source;
                var keyFile = keyFileSource.Item;
                if (!(keyFile.Item2 is Morph.FSContracts.LicensingTypes.KeyFileResult.KeyData))
                    result = Microsoft.FSharp.Core.FSharpResult<Tuple<Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo, LicenseStorage.StoredLicense>, string>.NewError(StringLookup.LookupString(-1667712972));
                else
                {
                    var keyData = (Morph.FSContracts.LicensingTypes.KeyFileResult.KeyData) keyFile.Item2;
                    var keyText = keyData.Item;
                    Morph.FSContracts.LicensingTypes.EnvironmentInfo environment;
                    { var item = context.Item; environment = item.Item2; }
                    if (!(environment is Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server))
                        result = Microsoft.FSharp.Core.FSharpResult<Tuple<Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo, LicenseStorage.StoredLicense>, string>.NewError
                            (StringLookup.LookupString(-1667712772));
                    else
                    {
                        var server = (Morph.FSContracts.LicensingTypes.EnvironmentInfo.Server) environment;
                        var serverInfo = server.Item;
                        // On success the server info and the parsed license are returned together;
                        // on failure only the exception's Message is kept.
                        var parsed = SignatureProjections.ReadSignedLicense(keyText);
                        if ((parsed.Tag) == (Microsoft.FSharp.Core.FSharpResult<LicenseStorage.StoredLicense, System.Exception>.Tags.Ok))
                            result = Microsoft.FSharp.Core.FSharpResult<Tuple<Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo, LicenseStorage.StoredLicense>, string>.NewOk(Tuple.Create(serverInfo, parsed.ResultValue));
                        else
                        {
                            var error = parsed.ErrorValue;
                            result = Microsoft.FSharp.Core.FSharpResult<Tuple<Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo, LicenseStorage.StoredLicense>, string>.NewError(error.Message);
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            Exception error; { var wrapped = exception as System.Runtime.CompilerServices.RuntimeWrappedException; error = wrapped != null ? (Exception) wrapped.WrappedException : exception; }
            result = Microsoft.FSharp.Core.FSharpResult<Tuple<Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo, LicenseStorage.StoredLicense>, string>.NewError(error.Message);
        }
        return result;
    }

    /// <summary>
    /// Builds on ReadServerKeyData and passes an Error string through unchanged. The try also
    /// covers exceptions thrown by LicenseMapper.GetLicensePacks, which become an Error holding the
    /// message.
    /// </summary>
    internal static  Microsoft.FSharp.Core.FSharpResult<Morph.Engine.Licensing.Types.LicensePack[], string> GetLicensePacks(Morph.FSContracts.LicensingTypes.LicenseContext context) {
        Microsoft.FSharp.Core.FSharpResult<Morph.Engine.Licensing.Types.LicensePack[], string> result;
        try
        {
            var keyData = LicenseChecker.ReadServerKeyData(context);
            if ((keyData.Tag) == (Microsoft.FSharp.Core.FSharpResult<Tuple<Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo, LicenseStorage.StoredLicense>, string>.Tags.Ok))
            {
                // Item1 of the Ok tuple is the server environment info and Item2 is the stored
                // license.
                var license = keyData.ResultValue.Item2;
                var serverInfo = keyData.ResultValue.Item1;
                result = Microsoft.FSharp.Core.FSharpResult<Morph.Engine.Licensing.Types.LicensePack[], string>.NewOk(LicenseMapper.GetLicensePacks(serverInfo, license));
            }
            else
                result = Microsoft.FSharp.Core.FSharpResult<Morph.Engine.Licensing.Types.LicensePack[], string>.NewError(keyData.ErrorValue);
        }
        catch (Exception exception)
        {
            Exception error; { var wrapped = exception as System.Runtime.CompilerServices.RuntimeWrappedException; error = wrapped != null ? (Exception) wrapped.WrappedException : exception; }
            result = Microsoft.FSharp.Core.FSharpResult<Morph.Engine.Licensing.Types.LicensePack[], string>.NewError(error.Message);
        }
        return result;
    }

    /// <summary>
    /// Same shape as GetLicensePacks, but the server info and license are passed to
    /// LicenseMapper.GetAdvancedSpacesPacks instead.
    /// </summary>
    internal static Microsoft.FSharp.Core.FSharpResult<Morph.Engine.Licensing.Types.AdvancedSpacesPack[], string> GetAdvancedSpacesPacks(Morph.FSContracts.LicensingTypes.LicenseContext context) {
        Microsoft.FSharp.Core.FSharpResult<Morph.Engine.Licensing.Types.AdvancedSpacesPack[], string> result;
        try
        {
            var keyData = LicenseChecker.ReadServerKeyData(context);
            if ((keyData.Tag) == (Microsoft.FSharp.Core.FSharpResult<Tuple<Morph.FSContracts.LicensingTypes.ServerEnvironmentInfo, LicenseStorage.StoredLicense>, string>.Tags.Ok))
            {
                var license = keyData.ResultValue.Item2;
                var serverInfo = keyData.ResultValue.Item1;
                result = Microsoft.FSharp.Core.FSharpResult<Morph.Engine.Licensing.Types.AdvancedSpacesPack[], string>.NewOk(LicenseMapper.GetAdvancedSpacesPacks(serverInfo, license));
            }
            else
                result = Microsoft.FSharp.Core.FSharpResult<Morph.Engine.Licensing.Types.AdvancedSpacesPack[], string>.NewError(keyData.ErrorValue);
        }
        catch (Exception exception)
        {
            Exception error; { var wrapped = exception as System.Runtime.CompilerServices.RuntimeWrappedException; error = wrapped != null ? (Exception) wrapped.WrappedException : exception; }
            result = Microsoft.FSharp.Core.FSharpResult<Morph.Engine.Licensing.Types.AdvancedSpacesPack[], string>.NewError(error.Message);
        }
        return result;
    }
}
