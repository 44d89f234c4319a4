/*
 * Runs an interactive Microsoft identity sign-in in WPF through an embedded browser and wraps the
 * token result, along with cache data gathered by a token cache callback, into an
 * AzureAuthResultWithMsal. A single shared instance serves the Azure interactive auth interface.
 * MSAL failures become either cancellation or a general exception. The localize markup extensions
 * resolve XAML values through Localizer, mostly keyed by the lowercased type name of the XAML root
 * object plus Key. They return the localized value, a double or a GridLength.
 */
namespace Morph.Wpf.Common.Auth {
    public partial class WpfAzureInteractiveAuthFeature: global::Morph.DataDrivers.Common.Azure.IAzureInteractiveAuthFeature {
        /// <summary>
        /// Created eagerly when the class is first used and exposed through Instance.
        /// </summary>
        static readonly global::Morph.Wpf.Common.Auth.WpfAzureInteractiveAuthFeature instance = new global::Morph.Wpf.Common.Auth.WpfAzureInteractiveAuthFeature();
        public static global::Morph.Wpf.Common.Auth.WpfAzureInteractiveAuthFeature Instance { get => instance; }

        public async global::System.Threading.Tasks.Task<global::Morph.DataDrivers.Common.Azure.AzureAuthResultWithMsal> AuthenticateInteractiveAsync(string clientId, string tenant, string[] scopes, global::System.Threading.CancellationToken cancellationToken) {
            var capture = new TokenCacheCapture();
            var builder = global::Microsoft.Identity.Client.PublicClientApplicationBuilder.Create(clientId)
                .WithAuthority(global::Microsoft.Identity.Client.AzureCloudInstance.AzurePublic, tenant, true)
                .WithRedirectUri("");
            // A new application is built on every call, so each sign-in uses its own in-memory
            // user token cache.
            var app = global::Microsoft.Identity.Client.Desktop.DesktopExtensions.WithWindowsEmbeddedBrowserSupport(builder).Build();
            // Cleared before the callback is registered, so the value handed out is either set
            // during this call or null.
            capture.CachedData = null;
            app.UserTokenCache.SetAfterAccess(capture.OnAfterAccess);
            // The first cached account, or null if there is none, is passed as a hint, while
            // Prompt.SelectAccount still shows the account picker.
            var account = global::System.Linq.Enumerable.FirstOrDefault(await app.GetAccountsAsync());
            try {
                var result = await app.AcquireTokenInteractive(scopes)
                    .WithAccount(account)
                    .WithPrompt(global::Microsoft.Identity.Client.Prompt.SelectAccount)
                    .WithUseEmbeddedWebView(true)
                    .ExecuteAsync(cancellationToken);
                // CachedData is the first argument; scopes are copied into an array, and the full
                // MSAL result is kept as the last argument.
                return new global::Morph.DataDrivers.Common.Azure.AzureAuthResultWithMsal(capture.CachedData, result.AccessToken, result.Account.Username, global::System.Linq.Enumerable.ToArray(result.Scopes), result.TenantId, result);
            } catch (global::Microsoft.Identity.Client.MsalException ex) {
                var errorCode = ex.ErrorCode;
                if (errorCode == "" || errorCode == "") {
                    throw new global::System.OperationCanceledException();
                }
                // Other MSAL errors become a plain Exception whose message is the error code, a
                // newline, then the MSAL message.
                throw new global::System.Exception($"{ex.ErrorCode}{(global::System.Environment.NewLine)}{ex.Message}");
            }
        }

        private sealed partial class TokenCacheCapture {
            public string? CachedData;
        }
    }
}

namespace Morph.Wpf.Common.Extensions {
    public class LocalizeDoubleExtension: global::Morph.Wpf.Common.Extensions.LocalizeExtensionBase {
        double defaultValue;
        public LocalizeDoubleExtension() {
        }
        public LocalizeDoubleExtension(string key, double defaultValue) : base(key) {
            DefaultValue = defaultValue;
        }
        public double DefaultValue { get => defaultValue; set => defaultValue = value; }
        /// <summary>
        /// The element key, Key and DefaultValue all go to LocalizeDouble, and its double is
        /// returned boxed.
        /// </summary>
        public override object ProvideValue(global::System.IServiceProvider provider) => global::Morph.CSContracts.Localization.Localizer.LocalizeDouble(base.GetElementKey(provider), base.Key, DefaultValue);
    }
    public class LocalizeExtension: global::Morph.Wpf.Common.Extensions.LocalizeExtensionBase {
        public LocalizeExtension() {
        }
        public LocalizeExtension(string key) : base(key) {
        }
        public override object ProvideValue(global::System.IServiceProvider provider) => global::Morph.CSContracts.Localization.Localizer.Localize(base.GetElementKey(provider), base.Key);
    }
    public class LocalizeGridLengthExtension: global::Morph.Wpf.Common.Extensions.LocalizeExtensionBase {
        double defaultValue;
        public LocalizeGridLengthExtension() {
        }
        public LocalizeGridLengthExtension(string key, double defaultValue) : base(key) {
            DefaultValue = defaultValue;
        }
        public double DefaultValue { get => defaultValue; set => defaultValue = value; }
        /// <summary>
        /// Same lookup as LocalizeDoubleExtension, wrapped in GridLength's single-value
        /// constructor, which gives a pixel length.
        /// </summary>
        public override object ProvideValue(global::System.IServiceProvider provider) => new global::System.Windows.GridLength(global::Morph.CSContracts.Localization.Localizer.LocalizeDouble(base.GetElementKey(provider), base.Key, DefaultValue));
    }
    public class LocalizeSharedExtension: global::Morph.Wpf.Common.Extensions.LocalizeExtensionBase {
        public LocalizeSharedExtension() {
        }
        public LocalizeSharedExtension(string key) : base(key) {
        }
        /// <summary>
        /// Only Key is passed, with no element key, so the value is the same whichever root object
        /// the XAML belongs to.
        /// </summary>
        public override object ProvideValue(global::System.IServiceProvider provider) => global::Morph.CSContracts.Localization.Localizer.Localize(base.Key);
    }
    public abstract class LocalizeExtensionBase: global::System.Windows.Markup.MarkupExtension {
        string key = string.Empty;
        public LocalizeExtensionBase() {
        }
        public LocalizeExtensionBase(string key) {
            Key = key;
        }
        public string Key { get => key; set => key = value; }
        protected string GetElementKey(global::System.IServiceProvider provider) {
            // For a root object of type MainWindow the key is "mainwindow". The provider must
            // supply IRootObjectProvider; otherwise the as-cast yields null and the call throws
            // NullReferenceException.
            return (provider.GetService(typeof(global::System.Xaml.IRootObjectProvider)) as global::System.Xaml.IRootObjectProvider).RootObject.GetType().Name.ToLower();
        }
    }
}
