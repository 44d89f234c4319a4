using Morph.Server.BusinessLogic.Boards.Issues;

namespace Morph.Server.BusinessLogic.Boards.Issues {
    /// <summary>
    /// The value for a <see cref="IssueAttachmentEntity.CatalogAssetReference"/> attachment to an issue.
    /// </summary>
    public class IssueAttachmentParameterValue {

        /// <summary>
        /// Parameter name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// One of the nested subclasses; the subclass type decides how the raw text is read.
        /// </summary>
        public ParameterValue Value { get; set; }

        /// <summary>
        /// Describes the kind of value a raw text contains.
        /// </summary>
        public abstract class ParameterValue {
            /// <summary>
            /// Protected so only the nested kinds below can derive from it.
            /// </summary>
            protected ParameterValue() { }

            /// <summary>
            /// Cell text contains the actual cell text as taken from the table.
            /// </summary>
            public class CellTextValue : ParameterValue {
                /// <summary>
                /// Each kind carries its own XmlCode tag, so these constants must stay distinct to
                /// tell the kinds apart when read back.
                /// </summary>
                public const string XmlCode = $"Cell.Text";
                public string TextContents { get; set; }
            }

            /// <summary>
            /// Cell contains no value.
            /// </summary>
            public class CellNothingValue : ParameterValue {
                /// <summary>
                /// Carries no payload; the kind alone says the cell was empty.
                /// </summary>
                public const string XmlCode = $"Cell.Nothing";
            }

            /// <summary>
            /// Raw text, unspecified type.
            /// </summary>
            public class RawTextValue : ParameterValue {
                public const string XmlCode = $"RawText";
                public string Value { get; set; }
            }
        }
    }
}
