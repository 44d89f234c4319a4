/*
 * Resolves licenses for the engine and its clients. It evaluates a license source against the
 * stored environment info and turns the result into engine features, client info or an encoded
 * feature token. It also raises LicenseUpdated whenever the current source is replaced. Each async
 * interface method hands a LicensingTasks object to Ply's runAsTask, so the real work lives in
 * those task types, which call back into this object. The refresh timer callback refreshes through
 * CurrentLicenseProvider and then stores the result with UpdateCurrentLicense. State shared across
 * members is CurrentLicenseSource, CurrentLicenseProvider, Configuration, environmentInfo and
 * Timer.
 */
using CSC = Morph.CSContracts;
using Morph.Engine.Licensing.Types;
using System;
using System.Threading.Tasks;
using System.Threading;
using TPL = System.Threading.Tasks;
using PV = Ply;
using Microsoft.FSharp.Core;
using DB = Morph.FSContracts.DataAccess;
using S = Morph.FSContracts;
using static Morph.FSContracts.LicensingTypes;
using System.ComponentModel;
using static Morph.FSContracts.Helper;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using Morph.Engine.Licensing.FeatureToken;

namespace Morph.Engine.Licensing
{
  [Serializable]
  public partial class LicensingServiceImpl : ILicensingServiceInternal
  {
    /// <summary>
    /// The timer option is null when it is None, so the timer is disposed only when one was
    /// created. The license provider is released afterwards in either case.
    /// </summary>
    void System.IDisposable.Dispose()
    {
      FSharpOption<System.Threading.Timer> match=Timer;
      if(match!=null)
      {
        FSharpOption<System.Threading.Timer> v=match;
        v.Value.Dispose();
      }
      DisposeLicenseProvider();
    }
    /// <summary>
    /// Handlers attach to the F# event's Publish side, so they receive each Trigger call made in
    /// UpdateCurrentLicense.
    /// </summary>
    event LicenseRefreshedDelegate ILicensingService.LicenseUpdated
    {
      add
      {
        LicenseUpdatedEvent.Publish.AddHandler(value);
      }
      remove
      {
        LicenseUpdatedEvent.Publish.RemoveHandler(value);
      }
    }
    Task<FSharpResult<LicenseFeatures,CSC.Errors.Error>> ILicensingServiceInternal.ResolveLicenseForEngineAsync(CancellationToken ct)
    {
      return PV.TplPrimitives.runAsTask<FSharpResult<LicenseFeatures,CSC.Errors.Error>>(new LicensingTasks.ResolveLicenseForEngine(this,ct));
    }
    Task<(LicenseContext,LicenseResultForClients)> ILicensingService.ResolveCurrentLicenseInfoAsync(CancellationToken ct)
    {
      return PV.TplPrimitives.runAsTask<(LicenseContext,LicenseResultForClients)>(new LicensingTasks.ResolveCurrentLicenseInfo(this,ct));
    }
    Task<(LicenseContext,LicenseResultForClients)> ILicensingService.ChangeConfigurationAsync(LicenseConfiguration config, CancellationToken ct)
    {
      return PV.TplPrimitives.runAsTask<(LicenseContext,LicenseResultForClients)>(new LicensingTasks.ChangeConfiguration(this,config,ct));
    }
    Task<(LicenseContext,LicenseResultForClients)> ILicensingService.PreviewLicenseInfoAsync(LicenseConfiguration config, CancellationToken ct)
    {
      return PV.TplPrimitives.runAsTask<(LicenseContext,LicenseResultForClients)>(new LicensingTasks.PreviewLicenseInfo(this,config,ct));
    }
    Task<(LicenseContext,LicenseResultForClients)> ILicensingService.PreviewRefreshedLicenseInfoAsync(LicenseConfiguration config, CancellationToken ct)
    {
      return PV.TplPrimitives.runAsTask<(LicenseContext,LicenseResultForClients)>(new LicensingTasks.PreviewRefreshedLicenseInfo(this,config,ct));
    }
    /// <summary>
    /// Only the KeyFilePath case of Configuration yields a path. Every other case returns null,
    /// which F# reads as None.
    /// </summary>
    FSharpOption<string> ILicensingServiceInternal.GetLicenseKeyFilePath()
    {
      LicenseConfiguration match=Configuration;
      if(match.Tag==LicenseConfiguration.Tags.KeyFilePath)
      {
        LicenseConfiguration.KeyFilePath v=(LicenseConfiguration.KeyFilePath)match;
        return FSharpOption<string>.Some(v.Item);
      }
      return null;
    }
    /// <summary>
    /// Token data goes into the feature token only when the current license is valid, came from a
    /// Token source and holds TokenData. A valid license from any other source, or an invalid one,
    /// leaves the data as None.
    /// </summary>
    string CSC.Catalog.IFeatureTokenProvider.GetFeatureToken()
    {
      LicensingServiceImpl service=this;
      FSharpOption<Tuple<LicenseSource,LicenseResultInternal>> match=service.TryGetValidLicense();
      FSharpOption<string> match2=null;
      if(match!=null)
      {
        Tuple<LicenseSource,LicenseResultInternal> v=match.Value;
        if(v.Item1 is LicenseSource.Token)
        {
          LicenseSource.Token va=(LicenseSource.Token)v.Item1;
          if(va.Item is TokenResult.TokenData)
          {
            string v2=((TokenResult.TokenData)va.Item).Item;
            match2=FSharpOption<string>.Some(v2);
          }
        }
      }
      FSharpOption<string> ge=match2;
      // Domain and account names are read from desktop environment info.
      EnvironmentInfo match3=environmentInfo;
      DesktopEnvironmentInfo match4;
      if(match3 is EnvironmentInfo.Desktop)
      {
        match4=((EnvironmentInfo.Desktop)match3).Item;
      }
      else
      {
        // For any non-desktop environment the value comes from S.Helper.systemfail instead.
        match4=S.Helper.systemfail<DesktopEnvironmentInfo>(StringResources.Get(-1604474231));
      }
      var match5=match4;
      // The token is built with the literal 1 as its first field and then encoded to the returned
      // string.
      return FeatureTokenEncoder.Encode(new FeatureToken.FeatureToken(1,ge,match5.DomainName,match5.AccountName));
    }
    internal LicenseResultInternal ResolveLicense(LicenseSource source)
    {
      // Nothing is cached. Each call evaluates the source again with a new RegistryStorage, so
      // repeated calls can reflect changed registry or environment state.
      return LicenseEvaluator.Evaluate(LicenseContext.NewLicenseContext((source, environmentInfo)),new DemoLicense.RegistryStorage());
    }
    internal Task<Tuple<LicenseSource, LicenseResultInternal>> LoadLicenseAsync(CancellationToken ct, Morph.Engine.Licensing.Types.ILicenseProvider provider)
    {
      return PV.TplPrimitives.runAsTask< Tuple < LicenseSource,LicenseResultInternal > >(new LicensingTasks.LoadLicense(this,ct,provider));
    }
    internal Task<Tuple<LicenseSource, LicenseResultInternal>> RefreshLicenseAsync(CancellationToken ct, Morph.Engine.Licensing.Types.ILicenseProvider provider)
    {
      return PV.TplPrimitives.runAsTask< Tuple < LicenseSource,LicenseResultInternal > >(new LicensingTasks.RefreshLicense(this,ct,provider));
    }
    internal Task<Tuple<LicenseSource, LicenseResultInternal>> ReloadLicenseAsync(CancellationToken ct, Morph.Engine.Licensing.Types.ILicenseProvider provider)
    {
      return PV.TplPrimitives.runAsTask< Tuple < LicenseSource,LicenseResultInternal > >(new LicensingTasks.ReloadLicense(this,ct,provider));
    }
    /// <summary>
    /// Returns None when evaluating the current source gives an Error. Otherwise it returns the
    /// source paired with its result.
    /// </summary>
    internal FSharpOption<Tuple<LicenseSource,LicenseResultInternal>> TryGetValidLicense()
    {
      LicensingServiceImpl service=this;
      LicenseResultInternal res=service.ResolveLicense(CurrentLicenseSource);
      if(res is LicenseResultInternal.Error)
      {
        return null;
      }
      LicenseSource b=CurrentLicenseSource;
      return FSharpOption<Tuple<LicenseSource,LicenseResultInternal>>.Some(new Tuple<LicenseSource,LicenseResultInternal>(b,res));
    }
    /// <summary>
    /// Evaluation errors are turned into a CSC error by LicensingHelpers, using the same context
    /// built from this source and environment.
    /// </summary>
    internal FSharpResult<LicenseFeatures,CSC.Errors.Error> GetLicenseFeatures(LicenseSource source, LicenseResultInternal res2)
    {
      LicenseContext context=LicenseContext.NewLicenseContext((source, environmentInfo));
      LicenseResult match=res2.ToLicenseResult(context);
      if(match is LicenseResult.Error)
      {
        LicenseResult.Error v=(LicenseResult.Error)match;
        var error=v.item;
        return FSharpResult<LicenseFeatures,CSC.Errors.Error>.NewError(LicensingHelpers.GetLicenseError(error,context));
      }
      // Any result that is not Error is taken to be the LicenseFeatures case.
      LicenseResult.LicenseFeatures v2=(LicenseResult.LicenseFeatures)match;
      return FSharpResult<LicenseFeatures,CSC.Errors.Error>.NewOk(v2.item);
    }
    internal (LicenseContext,LicenseResultForClients) CreateClientLicenseInfo(LicenseSource source, LicenseResultInternal resInternal)
    {
      LicenseContext context=LicenseContext.NewLicenseContext((source, environmentInfo));
      return (context, resInternal.ToClientResult(context));
    }
    /// <summary>
    /// The source is stored before the event fires, so handlers that read CurrentLicenseSource see
    /// the new value. The event arguments are the same context and client result that
    /// CreateClientLicenseInfo returns.
    /// </summary>
    internal void UpdateCurrentLicense(LicenseSource source, LicenseResultInternal resInternal)
    {
      LicensingServiceImpl service=this;
      CurrentLicenseSource=source;
      LicenseUpdatedEvent.Trigger(LanguagePrimitives.IntrinsicFunctions.CheckThis<LicensingServiceImpl>(self.contents),service.CreateClientLicenseInfo(source,resInternal));
    }
    /// <summary>
    /// The timer thread blocks until the refresh task finishes. Passing CancellationToken.None
    /// means the refresh cannot be cancelled.
    /// </summary>
    internal void OnRefreshTimer(object o)
    {
      LicensingServiceImpl service=this;
      Tuple<LicenseSource, LicenseResultInternal> awaitedPat=service.RefreshLicenseAsync(CancellationToken.None,CurrentLicenseProvider).GetAwaiter().GetResult();
      LicenseSource arg=awaitedPat.Item1;
      LicenseResultInternal arg2=awaitedPat.Item2;
      service.UpdateCurrentLicense(arg,arg2);
    }
    /// <summary>
    /// Providers that do not implement IDisposable are left as they are.
    /// </summary>
    internal void DisposeLicenseProvider()
    {
      var v=CurrentLicenseProvider;
      var v1=v as IDisposable;
      if(v1!=null)
      {
        var v2=v1;
        v2.Dispose();
        return;
      }
    }
  }
}
