/*
 * Wraps small projections over license pack values as reusable functions. LicensePackToItem builds
 * a LicensePackItem from a LicensePack. The Name and Identity classes return either a string key
 * or the value itself. The two selectors split AdvancedSpacePack values by case into optional
 * payloads. None of the classes keeps per-call data, so the shared Instance fields are reused
 * rather than allocating new function objects.
 */
namespace App.Connectors
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using Microsoft.FSharp.Core;
    using Morph.Engine.Licensing.Types;
    using Morph.Server.FSLogic.Models.DynamicLicensing;

    internal static class LicensePackProjections
    {
        [Serializable]
        internal sealed class LicensePackToItem : FSharpFunc<LicensePack, LicensePackItem>
        {
            [DebuggerNonUserCode]
            internal LicensePackToItem()
            {
            }

            /// <summary>
            /// Builds a new LicensePackItem on each call through a target-typed constructor that
            /// takes the pack.
            /// </summary>
            public override LicensePackItem Invoke(LicensePack x) => new (x);

            /// <summary>
            /// Shared instance; the class holds no fields, so one object serves every caller.
            /// </summary>
            internal static readonly LicensePackToItem Instance = new LicensePackToItem();
        }

        [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class LicensePackItemName
        {
            /// <summary>
            /// Projects an item to its gpi string and leaves the item itself unchanged.
            /// </summary>
            internal static string Invoke(LicensePackItem x) => x.gpi;
        }

        [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class LicensePackItemIdentity
        {
            /// <summary>
            /// Returns its argument as is, so a value can serve as its own projection.
            /// </summary>
            internal static LicensePackItem Invoke(LicensePackItem x) => x;
        }

        [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class AdvancedSpacePackName
        {
            /// <summary>
            /// Takes the name from the nested PackData rather than from the pack itself.
            /// </summary>
            internal static string Invoke(AdvancedSpacePack x) => x.PackData.gpn;
        }

        [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class AdvancedSpacePackIdentity
        {
            internal static AdvancedSpacePack Invoke(AdvancedSpacePack x) => x;
        }

        [Serializable]
        internal sealed class ValidSpacePackSelector : FSharpFunc<AdvancedSpacePack, FSharpOption<ConsumerSpacesLicensePackItem>>
        {
            [DebuggerNonUserCode]
            internal ValidSpacePackSelector()
            {
            }

            /// <summary>
            /// Keeps only the Valid case: it returns Some with the wrapped item. For every other
            /// case it returns null, which FSharpOption uses to represent None. This option shape
            /// is what choose-style functions in FSharp.Core expect.
            /// </summary>
            public override FSharpOption<ConsumerSpacesLicensePackItem> Invoke(AdvancedSpacePack pack)
            {
                if (pack is AdvancedSpacePack.Valid)
                {
                    AdvancedSpacePack.Valid valid;
                    valid = (AdvancedSpacePack.Valid)pack;

                    return FSharpOption<ConsumerSpacesLicensePackItem>.Some(valid.item);
                }

                return null;
            }

            internal static readonly ValidSpacePackSelector Instance = new ValidSpacePackSelector();
        }

        [Serializable]
        internal sealed class WrongSpacePackSelector : FSharpFunc<AdvancedSpacePack, FSharpOption<WrongConsumerSpacePack>>
        {
            [DebuggerNonUserCode]
            internal WrongSpacePackSelector()
            {
            }

            /// <summary>
            /// Mirror of the valid selector: a Wrong pack yields Some of its item, and all other
            /// cases yield None as null.
            /// </summary>
            public override FSharpOption<WrongConsumerSpacePack> Invoke(AdvancedSpacePack pack)
            {
                if (pack is AdvancedSpacePack.Wrong)
                {
                    AdvancedSpacePack.Wrong wrong;
                    wrong = (AdvancedSpacePack.Wrong)pack;

                    return FSharpOption<WrongConsumerSpacePack>.Some(wrong.item);
                }

                return null;
            }

            internal static readonly WrongSpacePackSelector Instance = new WrongSpacePackSelector();
        }
    }
}
