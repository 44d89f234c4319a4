using System;
using System.Collections;
using App.Connectors;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The state of a space feature module: Disabled, Initializing, Operating (with its model),
    /// Reloading (keeping the model it ran with), NotLicensed (with the licensing reasons),
    /// ConfigurationError or FatalLoadError (with the exception). Equality and hashing are
    /// structural, as the F# union gives them.
    /// </summary>
    [Serializable]
    public abstract class SpaceFeatureState<TModel> : IEquatable<SpaceFeatureState<TModel>>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int Disabled = 0;
            public const int Initializing = 1;
            public const int Operating = 2;
            public const int Reloading = 3;
            public const int NotLicensed = 4;
            public const int ConfigurationError = 5;
            public const int FatalLoadError = 6;
        }

        internal readonly int _tag;

        private static readonly SpaceFeatureState<TModel> _unique_Disabled = new _Disabled();
        private static readonly SpaceFeatureState<TModel> _unique_Initializing = new _Initializing();

        internal SpaceFeatureState(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        public static SpaceFeatureState<TModel> Disabled => _unique_Disabled;

        public static SpaceFeatureState<TModel> Initializing => _unique_Initializing;

        public static SpaceFeatureState<TModel> NewOperating(TModel item) => new Operating(item);

        public static SpaceFeatureState<TModel> NewReloading(TModel item) => new Reloading(item);

        public static SpaceFeatureState<TModel> NewNotLicensed(string[] reason) => new NotLicensed(reason);

        public static SpaceFeatureState<TModel> NewConfigurationError(FeatureConfigurationException item) => new ConfigurationError(item);

        public static SpaceFeatureState<TModel> NewFatalLoadError(FeatureInitializationException item) => new FatalLoadError(item);

        public bool IsDisabled => _tag == Tags.Disabled;
        public bool IsInitializing => _tag == Tags.Initializing;
        public bool IsOperating => _tag == Tags.Operating;
        public bool IsReloading => _tag == Tags.Reloading;
        public bool IsNotLicensed => _tag == Tags.NotLicensed;
        public bool IsConfigurationError => _tag == Tags.ConfigurationError;
        public bool IsFatalLoadError => _tag == Tags.FatalLoadError;

        /// <summary>
        /// The feature has a model to work with: it is operating, or reloading with the model it ran
        /// with.
        /// </summary>
        public bool IsSuccessfullyActivated() => IsOperating || IsReloading;

        /// <summary>
        /// The feature's data while it is operating or reloading; None in the other states.
        /// </summary>
        public FSharpOption<TModel> GetData() => this switch
        {
            Operating operating => FSharpOption<TModel>.Some(operating.Item),
            Reloading reloading => FSharpOption<TModel>.Some(reloading.Item),
            _ => FSharpOption<TModel>.None,
        };

        public bool Equals(object obj, IEqualityComparer comp)
            => obj is SpaceFeatureState<TModel> other && SpaceFeatureStateHelpers.SpaceFeatureStateEquals(this, other, comp, null);

        public int GetHashCode(IEqualityComparer comp)
            => SpaceFeatureStateHelpers.GetSpaceFeatureHashCode(comp, this, null);

        public bool Equals(SpaceFeatureState<TModel> other)
            => other != null && SpaceFeatureStateHelpers.SpaceFeatureStateEquals(this, other, LanguagePrimitives.GenericEqualityComparer, null);

        public override bool Equals(object obj) => obj is SpaceFeatureState<TModel> other && Equals(other);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public override string ToString() => _tag switch
        {
            Tags.Disabled => "Disabled",
            Tags.Initializing => "Initializing",
            Tags.Operating => "Operating",
            Tags.Reloading => "Reloading",
            Tags.NotLicensed => "NotLicensed",
            Tags.ConfigurationError => "ConfigurationError",
            _ => "FatalLoadError"
        };

        [Serializable]
        private sealed class _Disabled : SpaceFeatureState<TModel>
        {
            internal _Disabled() : base(Tags.Disabled)
            {
            }
        }

        [Serializable]
        private sealed class _Initializing : SpaceFeatureState<TModel>
        {
            internal _Initializing() : base(Tags.Initializing)
            {
            }
        }

        [Serializable]
        public sealed class Operating : SpaceFeatureState<TModel>
        {
            internal readonly TModel item;

            internal Operating(TModel item) : base(Tags.Operating)
            {
                this.item = item;
            }

            public TModel Item => item;
        }

        [Serializable]
        public sealed class Reloading : SpaceFeatureState<TModel>
        {
            internal readonly TModel item;

            internal Reloading(TModel item) : base(Tags.Reloading)
            {
                this.item = item;
            }

            public TModel Item => item;
        }

        [Serializable]
        public sealed class NotLicensed : SpaceFeatureState<TModel>
        {
            internal readonly string[] _reason;

            internal NotLicensed(string[] reason) : base(Tags.NotLicensed)
            {
                _reason = reason;
            }

            public string[] reason => _reason;
        }

        [Serializable]
        public sealed class ConfigurationError : SpaceFeatureState<TModel>
        {
            internal readonly FeatureConfigurationException item;

            internal ConfigurationError(FeatureConfigurationException item) : base(Tags.ConfigurationError)
            {
                this.item = item;
            }

            public FeatureConfigurationException Item => item;
        }

        [Serializable]
        public sealed class FatalLoadError : SpaceFeatureState<TModel>
        {
            internal readonly FeatureInitializationException item;

            internal FatalLoadError(FeatureInitializationException item) : base(Tags.FatalLoadError)
            {
                this.item = item;
            }

            public FeatureInitializationException Item => item;
        }
    }
}
