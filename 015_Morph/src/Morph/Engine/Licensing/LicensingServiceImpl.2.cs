/*
 * Resolves, refreshes and changes the current license through an ILicenseProvider, and turns each
 * license source the provider yields into a validation result by building a license context from
 * that source and the stored environment info. Results are then either finalized into features or
 * an error for internal callers, or adapted for clients and published through the LicenseRefreshed
 * event. The refresh callback stores the new source before it raises that event. Dispose releases
 * the timer first and then the provider.
 */
using Morph.DataServices;
using Morph.Engine.Licensing.Types;
using Morph.FSContracts.LicensingTypes;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using System.Timers;
using Ply;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using LanguagePrimitives = Microsoft.FSharp.Core.LanguagePrimitives;

using static Morph.Engine.Licensing.Types.LicensingServiceProxyExtensions;

namespace Morph.Engine.Licensing
{
    [Serializable]
    public partial class LicensingServiceImpl : ILicensingServiceInternal

    {
        void IDisposable.Dispose()
        {
            // Timer is read once into a local, so the null check and the Dispose call act on the
            // same value.
            var timer = Timer;

            if (timer != null)
            {
                timer.Value.Dispose();
            }

            // The provider is released only if it implements IDisposable.
            DisposeLicenseProvider();
        }

        event LicenseRefreshedDelegate ILicensingService.LicenseRefreshed
        {
            // Handlers are attached to the F# event's Publish object, so C# subscribers join the
            // same list that LicenseRefreshedEvent.Trigger invokes.
            add
            {
                ((IDelegateEvent<LicenseRefreshedDelegate>)LicenseRefreshedEvent.Publish).AddHandler(value);
            }
            remove
            {
                ((IDelegateEvent<LicenseRefreshedDelegate>)LicenseRefreshedEvent.Publish).RemoveHandler(value);
            }
        }

        FSharpOption<string> ILicensingServiceInternal.GetLicenseKeyFilePath()
        {
            var configuration = Configuration;

            // Only the KeyFilePath configuration case carries a path. Any other case returns null,
            // which F# treats as None.
            if (configuration.IsKeyFilePath)
            {
                return FSharpOption<string>.Some(((LicenseConfiguration.KeyFilePath)(object)configuration).Item);
            }

            return null;
        }

        LicenseResultInternal InitLicenseContext(LicenseSource src)
        {
            // Each resolution builds a fresh context and a new DemoLicense.RegistryStorage, so no
            // state is carried between calls here.
            var ctx = LicenseContext.NewLicenseContext((src, environmentInfo));

            return LicenseValidation.resolveCurrentLicense(ctx, new DemoLicense.RegistryStorage());
        }

        async Task<Tuple<LicenseSource, LicenseResultInternal>> ResolveLicenseInfo(
            CancellationToken ct, ILicenseProvider sp)
        {
            // Bind passes the source returned by the provider into InitLicenseContext, and the
            // source is kept alongside the result. The pair is then copied into a System.Tuple for
            // C# callers.
            var licResult =
                await sp
                .GetLicenseSourceAsync(ct)
                .FSharpAwait()
                .Bind(
                    (src) =>
                    {
                        return InitLicenseContext(src);
                    });

            return new Tuple<LicenseSource, LicenseResultInternal>(licResult.Item1, licResult.Item2);
        }

        async Task<Tuple<LicenseSource, LicenseResultInternal>> RefreshLicenseInfo(
            CancellationToken ct, ILicenseProvider sp)
        {
            // Same shape as ResolveLicenseInfo, but the source comes from
            // PreviewLicenseRefreshAsync.
            var licResult =
                await sp
                .PreviewLicenseRefreshAsync(ct)
                .FSharpAwait()
                .Bind(
                    (src) =>
                    {
                        return InitLicenseContext(src);
                    });

            return new Tuple<LicenseSource, LicenseResultInternal>(licResult.Item1, licResult.Item2);
        }

        async Task<Tuple<LicenseSource, LicenseResultInternal>> ChangeLicenseInfo(
            CancellationToken ct, ILicenseProvider sp)
        {
            // Same shape again, but the provider is handed the current Configuration to switch to.
            var licResult =
                await sp
                .ChangeConfigurationAsync(Configuration, ct)
                .FSharpAwait()
                .Bind(
                    (src) =>
                    {
                        return InitLicenseContext(src);
                    });

            return new Tuple<LicenseSource, LicenseResultInternal>(licResult.Item1, licResult.Item2);
        }

        FSharpOption<Tuple<LicenseSource, LicenseResultInternal>> RefreshLocalLicenseInfo()
        {
            // Re-validates the already stored source without asking the provider. An error result
            // becomes None (null) rather than being passed on.
            var lr = InitLicenseContext(CurrentLicenseSource);

            if (lr.IsError)
                return null;
            else return FSharpOption<Tuple<LicenseSource, LicenseResultInternal>>.Some(
                new Tuple<LicenseSource, LicenseResultInternal>(CurrentLicenseSource, lr));
        }

        void UpdateLicenseSource(LicenseSource src)
        {
            CurrentLicenseSource = src;
        }

        // internal
        internal FSharpResult<LicenseFeatures, Error> FinalizeLicenseValidation(
            LicenseSource src, LicenseResultInternal ril)
        {
            var lc = LicenseContext.NewLicenseContext((src, environmentInfo));

            // The demo license is merged in first. An error case is turned into a public Error
            // using the same context, and otherwise the features are returned as Ok.
            var lr = ril.MergeDemoLicense(lc);

            if (lr.IsError)
            {
                var le = ((LicenseResult.Error)(object)lr).item;

                return FSharpResult<LicenseFeatures, Error>.NewError(LicensingHelpers.GetLicenseError(le, lc));
            }
            else {
                return FSharpResult<LicenseFeatures, Error>.NewOk(
                    ((LicenseResult.LicenseFeatures)(object)lr).item);
            }
        }

        (LicenseContext, LicenseResultForClients) FinalizeLicenseInfoForClients(
            LicenseSource src, LicenseResultInternal ril)
        {
            // The context is returned together with the client result, so event handlers receive
            // both.
            var lc = LicenseContext.NewLicenseContext((src, environmentInfo));

            return (lc, ril.AdaptForClients(lc));
        }

        void RefreshLicenseInfoDaily(object state)
        {
            // The callback returns void, so the async refresh is blocked on synchronously, with no
            // cancellation.
            var t = RefreshLicenseInfo(CancellationToken.None, CurrentLicenseProvider).GetAwaiter().GetResult();

            // The source is stored before the event fires, so handlers already see it as current.
            UpdateLicenseSource(t.Item1);

            LicenseRefreshedEvent.Trigger(this, FinalizeLicenseInfoForClients(t.Item1, t.Item2));
        }

        void DisposeLicenseProvider()
        {
            var cp = CurrentLicenseProvider;

            if (cp is IDisposable d)
            {
                d.Dispose();
            }
        }
    }
}
