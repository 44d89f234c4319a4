/*
 * Builds license state for a license source and shapes it into what later steps need: a (source,
 * result) pair, a feature result, or environment info paired with a client-facing license view.
 * Each method runs synchronously and wraps its value in a Ply. Only SaveLicenseTuple,
 * StoreLicenseTuple and FetchLicenseAndStore call PublishLicenseUpdate. The Fetch, Request and
 * Retrieve tuple methods only build state, so a caller that wants the update published must pass
 * their tuple through SaveLicenseTuple or StoreLicenseTuple afterwards.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using Ply;
using System;
using System.Diagnostics;
using LicenseError = Morph.Engine.Licensing.Types.LicenseError;

internal static partial class LicenseWorkflows2
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static FSharpOption<IEngineLicensingService> PreviewCache = null;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int CacheRevision;

    /// <summary>
    /// Publishes the pair to the service, then returns the same tuple unchanged so the call can sit
    /// between other Ply steps; StoreLicenseTuple has an identical body.
    /// </summary>
    internal static Ply<Tuple<LicenseSource, LicenseResult>> SaveLicenseTuple(
        LicensingService service,
        Tuple<LicenseSource, LicenseResult> tuple)
    {
        var licenseSource = tuple.Item1;
        var licenseResult = tuple.Item2;
        service.PublishLicenseUpdate(licenseSource, licenseResult);
        return new Ply<Tuple<LicenseSource, LicenseResult>>(tuple);
    }

    /// <summary>
    /// Turns an already built source and result into the service's feature result, which may hold
    /// an Error instead of features.
    /// </summary>
    internal static Ply<FSharpResult<LicenseFeatures, Error>> RequestLicenseResult(LicensingService service, LicenseSource licenseSource, LicenseResult licenseResult)
    {
        return new Ply<FSharpResult<LicenseFeatures, Error>>(service.ToLicenseResult(licenseSource, licenseResult));
    }

    internal static Ply<Tuple<LicenseSource, LicenseResult>> StoreLicenseTuple(
        LicensingService service,
        Tuple<LicenseSource, LicenseResult> tuple)
    {
        var licenseSource = tuple.Item1;
        var licenseResult = tuple.Item2;
        service.PublishLicenseUpdate(licenseSource, licenseResult);
        return new Ply<Tuple<LicenseSource, LicenseResult>>(tuple);
    }

    /// <summary>
    /// Builds the client view from a result the caller already has, without publishing it.
    /// </summary>
    internal static Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>> ComposeEnvironmentResult(LicensingService service, LicenseSource licenseSource, LicenseResult licenseResult)
    {
        return new Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>>(service.BuildClientLicenseInfo(licenseSource, licenseResult));
    }

    /// <summary>
    /// Does a full refresh in one step: build the state, publish it, then derive the client view
    /// from that same result, so the published and returned data come from one BuildLicenseState
    /// call.
    /// </summary>
    internal static Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>> FetchLicenseAndStore(LicensingService service, LicenseSource licenseSource)
    {
        var licenseResult = service.BuildLicenseState(licenseSource);
        service.PublishLicenseUpdate(licenseSource, licenseResult);
        return new Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>>(service.BuildClientLicenseInfo(licenseSource, licenseResult));
    }

    /// <summary>
    /// Produces a client view for a license that is not applied: nothing here is published, and
    /// only the key-file case goes through BuildLicenseState.
    /// </summary>
    internal static Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>> PreviewLicense(LicensingService service, LicensePreviewSource previewSource)
    {
        LicenseResult licenseResult;
        if (previewSource is LicensePreviewSource.KeyFile keyFile)
        {
            licenseResult = service.BuildLicenseState(LicenseSource.NewKeyFile(keyFile.Item));
        }
        else if (previewSource is LicensePreviewSource.Token token)
        {
            // A token retrieval failure becomes a license token error instead of being thrown, so
            // the preview still returns a result.
            if (token.Item is TokenPreviewResult.TokenError tokenError)
            {
                licenseResult = LicenseResult.Create(LicenseError.NewLicenseTokenError(Morph.Engine.Licensing.Types.TokenError.FromTokenRetrievalError(tokenError.Item)));
            }
            else
            {
                // Any Token case that is not TokenError is cast to TokenPreviewData; a different
                // case would throw InvalidCastException.
                var previewData = ((TokenPreviewResult.TokenPreviewData)token.Item).Item;
                licenseResult = LicenseValidator.CreateProfessionalLicense(previewData.LicenseeName, previewData.LicenseeEmail, previewData.ExpirationDate);
            }
        }
        else
        {
            // Any other preview source falls back to the free license, with every boolean feature
            // flag false and a null last argument.
            licenseResult = LicenseResult.Create(LicenseInfo.FreeLicense(), new LicenseFeatures(false, false, false, false, false, false, false, null));
        }
        return new Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>>(new ValueTuple<EnvironmentInfo, LicenseResultForClients>(service.EnvironmentInfo, licenseResult.ForClients(service.EnvironmentInfo)));
    }

    /// <summary>
    /// Builds state without publishing; RequestLicenseTuple and RetrieveLicenseTuple have the same
    /// body and also return the source with its result.
    /// </summary>
    internal static Ply<Tuple<LicenseSource, LicenseResult>> FetchLicenseTuple(LicensingService service, LicenseSource licenseSource)
    {
        var licenseResult = service.BuildLicenseState(licenseSource);
        return new Ply<Tuple<LicenseSource, LicenseResult>>(new Tuple<LicenseSource, LicenseResult>(licenseSource, licenseResult));
    }

    internal static Ply<Tuple<LicenseSource, LicenseResult>> RequestLicenseTuple(LicensingService service, LicenseSource licenseSource)
    {
        var licenseResult = service.BuildLicenseState(licenseSource);
        return new Ply<Tuple<LicenseSource, LicenseResult>>(new Tuple<LicenseSource, LicenseResult>(licenseSource, licenseResult));
    }

    internal static Ply<Tuple<LicenseSource, LicenseResult>> RetrieveLicenseTuple(LicensingService service, LicenseSource licenseSource)
    {
        var licenseResult = service.BuildLicenseState(licenseSource);
        return new Ply<Tuple<LicenseSource, LicenseResult>>(new Tuple<LicenseSource, LicenseResult>(licenseSource, licenseResult));
    }
}
