// The workflows the licensing service (src/Morph/Engine/Email/ImapSync.cs) runs as Ply tasks,
// built from the steps of LicenseWorkflows2.cs.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Errors;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using Ply;

internal static partial class LicenseWorkflows2
{
    /// <summary>
    /// Goes on with the result of an awaited task once it has finished.
    /// </summary>
    [Serializable]
    internal sealed class AwaitContinuation<TIn, TOut> : FSharpFunc<Unit, Ply<TOut>>
    {
        public TaskAwaiter<TIn> Awaiter;
        public Func<TIn, Ply<TOut>> Next;

        [DebuggerNonUserCode]
        internal AwaitContinuation(TaskAwaiter<TIn> awaiter, Func<TIn, Ply<TOut>> next)
        {
            Awaiter = awaiter;
            Next = next;
        }

        public override Ply<TOut> Invoke(Unit unitVar0) => Next(Awaiter.GetResult());
    }

    internal static Ply<TOut> AwaitThen<TIn, TOut>(Task<TIn> task, Func<TIn, Ply<TOut>> next)
    {
        TaskAwaiter<TIn> awaiter = task.GetAwaiter();
        return TplPrimitives.Binder<TOut>.Await<TaskAwaiter<TIn>, TIn>(ref awaiter, new AwaitContinuation<TIn, TOut>(awaiter, next));
    }

    /// <summary>
    /// The engine's licence: the current one when there is one, otherwise the one the provider
    /// gives, which is then published.
    /// </summary>
    [Serializable]
    internal sealed class ValidationResultComputation : FSharpFunc<Unit, Ply<FSharpResult<LicenseFeatures, Error>>>
    {
        public LicensingService Service;
        public CancellationToken CancellationToken;

        [DebuggerNonUserCode]
        internal ValidationResultComputation(LicensingService service, CancellationToken cancellationToken)
        {
            Service = service;
            CancellationToken = cancellationToken;
        }

        public override Ply<FSharpResult<LicenseFeatures, Error>> Invoke(Unit unitVar0)
        {
            LicensingService service = Service;
            FSharpOption<Tuple<LicenseSource, LicenseResult>> current = service.TryGetCurrentLicense();
            if (current != null)
            {
                return RequestLicenseResult(service, current.Value.Item1, current.Value.Item2);
            }
            return AwaitThen(service.LoadLicenseAsync(CancellationToken, service.licenseProvider),
                (Tuple<LicenseSource, LicenseResult> loaded) =>
                {
                    // SaveLicenseTuple publishes the loaded licence and gives the same pair back.
                    SaveLicenseTuple(service, loaded);
                    return RequestLicenseResult(service, loaded.Item1, loaded.Item2);
                });
        }
    }

    /// <summary>
    /// The client view of the current licence, loading and publishing it first when there is none.
    /// </summary>
    [Serializable]
    internal sealed class EnvironmentResultComputation : FSharpFunc<Unit, Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>>>
    {
        public LicensingService Service;
        public CancellationToken CancellationToken;

        [DebuggerNonUserCode]
        internal EnvironmentResultComputation(LicensingService service, CancellationToken cancellationToken)
        {
            Service = service;
            CancellationToken = cancellationToken;
        }

        public override Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>> Invoke(Unit unitVar0)
        {
            LicensingService service = Service;
            FSharpOption<Tuple<LicenseSource, LicenseResult>> current = service.TryGetCurrentLicense();
            if (current != null)
            {
                return ComposeEnvironmentResult(service, current.Value.Item1, current.Value.Item2);
            }
            return AwaitThen(service.LoadLicenseAsync(CancellationToken, service.licenseProvider),
                (Tuple<LicenseSource, LicenseResult> loaded) =>
                {
                    StoreLicenseTuple(service, loaded);
                    return ComposeEnvironmentResult(service, loaded.Item1, loaded.Item2);
                });
        }
    }

    /// <summary>
    /// Applies a new configuration: the old provider is released, the new one gives the licence
    /// source, and the licence built from it is published and returned.
    /// </summary>
    [Serializable]
    internal sealed class ConfigLicenseRefresh : FSharpFunc<Unit, Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>>>
    {
        public LicensingService Service;
        public LicenseConfiguration NewConfiguration;
        public CancellationToken CancellationToken;

        [DebuggerNonUserCode]
        internal ConfigLicenseRefresh(LicensingService service, LicenseConfiguration newConfiguration, CancellationToken cancellationToken)
        {
            Service = service;
            NewConfiguration = newConfiguration;
            CancellationToken = cancellationToken;
        }

        public override Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>> Invoke(Unit unitVar0)
        {
            LicensingService service = Service;
            service.DisposeProvider();
            service.configuration = NewConfiguration;
            service.licenseProvider = service.licenseProviderFactory.CreateProvider(NewConfiguration);
            return AwaitThen(service.licenseProvider.ObtainLicenseSourceAsync(CancellationToken),
                (LicenseSource source) => FetchLicenseAndStore(service, source));
        }
    }

    /// <summary>
    /// What a configuration would give, without applying it: nothing is published and the
    /// service keeps its provider.
    /// </summary>
    [Serializable]
    internal sealed class LicenseConfigEvaluation : FSharpFunc<Unit, Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>>>
    {
        public LicensingService Service;
        public LicenseConfiguration PreviewConfiguration;
        public CancellationToken CancellationToken;

        [DebuggerNonUserCode]
        internal LicenseConfigEvaluation(LicensingService service, LicenseConfiguration previewConfiguration, CancellationToken cancellationToken)
        {
            Service = service;
            PreviewConfiguration = previewConfiguration;
            CancellationToken = cancellationToken;
        }

        public override Ply<ValueTuple<EnvironmentInfo, LicenseResultForClients>> Invoke(Unit unitVar0)
        {
            LicensingService service = Service;
            ILicenseProvider provider = service.licenseProviderFactory.CreateProvider(PreviewConfiguration);
            return AwaitThen(provider.PreviewLicenseSourceAsync(CancellationToken), (LicensePreviewSource previewSource) =>
            {
                (provider as IDisposable)?.Dispose();
                return PreviewLicense(service, previewSource);
            });
        }
    }

    /// <summary>
    /// The licence of the source the provider holds (LoadLicenseAsync).
    /// </summary>
    [Serializable]
    internal sealed class ProviderFallbackComputation : FSharpFunc<Unit, Ply<Tuple<LicenseSource, LicenseResult>>>
    {
        public LicensingService Service;
        public CancellationToken CancellationToken;
        public ILicenseProvider Provider;

        [DebuggerNonUserCode]
        internal ProviderFallbackComputation(LicensingService service, CancellationToken cancellationToken, ILicenseProvider provider)
        {
            Service = service;
            CancellationToken = cancellationToken;
            Provider = provider;
        }

        public override Ply<Tuple<LicenseSource, LicenseResult>> Invoke(Unit unitVar0)
        {
            LicensingService service = Service;
            return AwaitThen(Provider.ObtainLicenseSourceAsync(CancellationToken), (LicenseSource source) => FetchLicenseTuple(service, source));
        }
    }

    /// <summary>
    /// The licence checked again on the timer (ValidateLicenseAsync): a provider that can fetch its
    /// source anew does so, any other gives the source it holds.
    /// </summary>
    [Serializable]
    internal sealed class ProviderLicenseComputation : FSharpFunc<Unit, Ply<Tuple<LicenseSource, LicenseResult>>>
    {
        public LicensingService Service;
        public CancellationToken CancellationToken;
        public ILicenseProvider Provider;

        [DebuggerNonUserCode]
        internal ProviderLicenseComputation(LicensingService service, CancellationToken cancellationToken, ILicenseProvider provider)
        {
            Service = service;
            CancellationToken = cancellationToken;
            Provider = provider;
        }

        public override Ply<Tuple<LicenseSource, LicenseResult>> Invoke(Unit unitVar0)
        {
            LicensingService service = Service;
            Task<LicenseSource> source = Provider is IRefreshableLicenseProvider refreshable
                ? refreshable.ObtainRefreshedLicenseSourceAsync(CancellationToken)
                : Provider.ObtainLicenseSourceAsync(CancellationToken);
            return AwaitThen(source, (LicenseSource obtained) => RequestLicenseTuple(service, obtained));
        }
    }

    /// <summary>
    /// The licence of a freshly fetched source (RefreshLicenseAsync).
    /// </summary>
    [Serializable]
    internal sealed class ProviderComputation : FSharpFunc<Unit, Ply<Tuple<LicenseSource, LicenseResult>>>
    {
        public LicensingService Service;
        public CancellationToken CancellationToken;
        public ILicenseProvider Provider;

        [DebuggerNonUserCode]
        internal ProviderComputation(LicensingService service, CancellationToken cancellationToken, ILicenseProvider provider)
        {
            Service = service;
            CancellationToken = cancellationToken;
            Provider = provider;
        }

        public override Ply<Tuple<LicenseSource, LicenseResult>> Invoke(Unit unitVar0)
        {
            LicensingService service = Service;
            Task<LicenseSource> source = Provider is IRefreshableLicenseProvider refreshable
                ? refreshable.ObtainRefreshedLicenseSourceAsync(CancellationToken)
                : Provider.ObtainLicenseSourceAsync(CancellationToken);
            return AwaitThen(source, (LicenseSource obtained) => RetrieveLicenseTuple(service, obtained));
        }
    }
}
