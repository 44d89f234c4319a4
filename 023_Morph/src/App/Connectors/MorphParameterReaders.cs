/*
 * Builds F# function objects that read MorphParameter subtypes from XElements. It also sets shared
 * parsing settings on model types in a static constructor. Each typed reader is a stateless
 * singleton that hands the element to its model type's Read method. AdaptParameterReader upcasts a
 * typed reader's result to the base MorphParameter, so readers for different subtypes can share
 * one function type. Value-list items are built from the xstr results for "v" and "l" and are
 * written out under the element name "I". Elements of unsupported kinds become
 * MorphParameterUnsupported objects that keep the raw XML.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using static Morph.Server.FSLogic.Helpers.Helper;

namespace App.Connectors
{
    internal static class MorphParameterReaders
    {
        /// <summary>
        /// Reading or writing this field first runs the static constructor below, which sets the
        /// shared checkbox and date values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] internal static int CachedReaderId;

        /// <summary>
        /// Assigns static fields on other model types, so these settings apply process-wide but
        /// only after this class is first touched.
        /// </summary>
        static MorphParameterReaders()
        {
            // Stores the spellings of a true checkbox value on the checkbox type. All five entries
            // are uppercase.
            MorphParameterCheckbox.trueArray = new string[] { "Y", "YES", "1", "T", "TRUE" };
            // Four-digit year, two-digit month and two-digit day, separated by dashes, in .NET
            // custom date format syntax.
            Morph.Server.FSLogic.Models.DateOnly.dateFormat = "yyyy-MM-dd";
            Morph.Server.FSLogic.Models.DateOnly.fnf = 3;
            MorphParameterCheckbox.fni = 4;
        }

        /// <summary>
        /// Use this when a reader must be stored as XElement -&gt; MorphParameter. The wrapped
        /// reader still produces the value; only the static type is widened.
        /// </summary>
        internal static FSharpFunc<XElement, MorphParameter> AdaptParameterReader<T>(FSharpFunc<XElement, T> fn) where T : MorphParameter
        {
            return new MorphParameterAdapter<T>(fn);
        }

        [Serializable]
        internal sealed class ValueListItemParser : FSharpFunc<XElement, MorphParameterValueListItem>
        {
            internal static readonly ValueListItemParser Instance = new ValueListItemParser();

            /// <summary>
            /// Passes the xstr result for "v" first and for "l" second to the item constructor, so
            /// swapping them would swap the item's two strings.
            /// </summary>
            public override MorphParameterValueListItem Invoke(XElement data)
            {
                return new MorphParameterValueListItem(xstr(data, "v"), xstr(data, "l"));
            }
        }

        [Serializable]
        internal sealed class ValueListItemWriter : FSharpFunc<MorphParameterValueListItem, XElement>
        {
            internal static readonly ValueListItemWriter Instance = new ValueListItemWriter();

            /// <summary>
            /// Writes each list item under the element name "I".
            /// </summary>
            public override XElement Invoke(MorphParameterValueListItem x)
            {
                return x.ToXml("I");
            }
        }

        [Serializable]
        internal sealed class ValueListItemLoader : FSharpFunc<XElement, MorphParameterValueListItem>
        {
            internal static readonly ValueListItemLoader Instance = new ValueListItemLoader();

            /// <summary>
            /// Reads the same two names in the same order as ValueListItemParser, so both give
            /// equivalent items for a given element.
            /// </summary>
            public override MorphParameterValueListItem Invoke(XElement data)
            {
                return new MorphParameterValueListItem(xstr(data, "v"), xstr(data, "l"));
            }
        }

        [Serializable]
        internal sealed class ValueListItemXmlWriter : FSharpFunc<MorphParameterValueListItem, XElement>
        {
            internal static readonly ValueListItemXmlWriter Instance = new ValueListItemXmlWriter();

            public override XElement Invoke(MorphParameterValueListItem x)
            {
                // Behaves the same as ValueListItemWriter and also uses the element name "I".
                return x.ToXml("I");
            }
        }

        [Serializable]
        internal sealed class MorphParameterAdapter<T> : FSharpFunc<XElement, MorphParameter> where T : MorphParameter
        {
            /// <summary>
            /// The typed reader that actually parses the element.
            /// </summary>
            public FSharpFunc<XElement, T> Function;

            internal MorphParameterAdapter(FSharpFunc<XElement, T> fn)
            {
                this.Function = fn;
            }

            public override MorphParameter Invoke(XElement elem)
            {
                // Only upcasts the typed result; nothing is checked or converted.
                return Function.Invoke(elem);
            }
        }

        [Serializable]
        internal sealed class MorphParameterFilePathReader : FSharpFunc<XElement, MorphParameterFilePath>
        {
            /// <summary>
            /// Holds no state, so one shared Instance serves every call. The reader classes below
            /// follow the same pattern, each calling its own type's Read.
            /// </summary>
            internal static readonly MorphParameterFilePathReader Instance = new MorphParameterFilePathReader();

            public override MorphParameterFilePath Invoke(XElement data)
            {
                // Parsing rules, including how missing values are handled, live in
                // MorphParameterFilePath.Read; this class only forwards the element.
                return MorphParameterFilePath.Read(data);
            }
        }

        [Serializable]
        internal sealed class MorphParameterTextReader : FSharpFunc<XElement, MorphParameterText>
        {
            internal static readonly MorphParameterTextReader Instance = new MorphParameterTextReader();

            public override MorphParameterText Invoke(XElement data)
            {
                return MorphParameterText.Read(data);
            }
        }

        [Serializable]
        internal sealed class MorphParameterCheckboxReader : FSharpFunc<XElement, MorphParameterCheckbox>
        {
            internal static readonly MorphParameterCheckboxReader Instance = new MorphParameterCheckboxReader();

            public override MorphParameterCheckbox Invoke(XElement data)
            {
                return MorphParameterCheckbox.Read(data);
            }
        }

        [Serializable]
        internal sealed class MorphParameterFolderPathReader : FSharpFunc<XElement, MorphParameterFolderPath>
        {
            internal static readonly MorphParameterFolderPathReader Instance = new MorphParameterFolderPathReader();

            public override MorphParameterFolderPath Invoke(XElement data)
            {
                return MorphParameterFolderPath.Read(data);
            }
        }

        [Serializable]
        internal sealed class MorphParameterDateReader : FSharpFunc<XElement, MorphParameterDate>
        {
            internal static readonly MorphParameterDateReader Instance = new MorphParameterDateReader();

            public override MorphParameterDate Invoke(XElement data)
            {
                return MorphParameterDate.Read(data);
            }
        }

        [Serializable]
        internal sealed class MorphParameterCalculatedReader : FSharpFunc<XElement, MorphParameterCalculated>
        {
            internal static readonly MorphParameterCalculatedReader Instance = new MorphParameterCalculatedReader();

            public override MorphParameterCalculated Invoke(XElement data)
            {
                return MorphParameterCalculated.Read(data);
            }
        }

        [Serializable]
        internal sealed class MorphParameterFixedListReader : FSharpFunc<XElement, MorphParameterFixedList>
        {
            internal static readonly MorphParameterFixedListReader Instance = new MorphParameterFixedListReader();

            public override MorphParameterFixedList Invoke(XElement data)
            {
                return MorphParameterFixedList.Read(data);
            }
        }

        [Serializable]
        internal sealed class MorphParameterMultipleChoiceReader : FSharpFunc<XElement, MorphParameterMultipleChoice>
        {
            internal static readonly MorphParameterMultipleChoiceReader Instance = new MorphParameterMultipleChoiceReader();

            public override MorphParameterMultipleChoice Invoke(XElement data)
            {
                return MorphParameterMultipleChoice.Read(data);
            }
        }

        [Serializable]
        internal sealed class MorphParameterUploadsReader : FSharpFunc<XElement, MorphParameterUploads>
        {
            internal static readonly MorphParameterUploadsReader Instance = new MorphParameterUploadsReader();

            public override MorphParameterUploads Invoke(XElement data)
            {
                return MorphParameterUploads.Read(data);
            }
        }

        [Serializable]
        internal sealed class MorphParameterColumnSelectorReader : FSharpFunc<XElement, MorphParameterColumnSelector>
        {
            internal static readonly MorphParameterColumnSelectorReader Instance = new MorphParameterColumnSelectorReader();

            public override MorphParameterColumnSelector Invoke(XElement data)
            {
                return MorphParameterColumnSelector.Read(data);
            }
        }

        [Serializable]
        internal sealed class MorphParameterUnsupportedFactory : FSharpFunc<XElement, MorphParameterUnsupported>
        {
            internal static readonly MorphParameterUnsupportedFactory Instance = new MorphParameterUnsupportedFactory();

            public override MorphParameterUnsupported Invoke(XElement data)
            {
                // All four string arguments are empty, but the original element is passed as the
                // last argument, so the source XML is kept even though nothing is read from it.
                return new MorphParameterUnsupported("", "", "", "", data);
            }
        }
    }
}
