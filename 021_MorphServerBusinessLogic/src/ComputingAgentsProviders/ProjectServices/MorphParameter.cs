/*
 * Models project parameters as a type hierarchy. An abstract base holds the name, note, display
 * name, a string form and a kind tag fixed at construction. Each nested sealed subclass passes its
 * own enum member to the base constructor and adds a Value typed for its kind. FixedList and
 * MultipleChoice also carry value/label items, and MultipleChoice adds a separator string.
 */
using System;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.ProjectServices
{
    public enum MorphParameterType
    {
        FilePath,
        Text,
        Checkbox,
        FolderPath,
        Date,
        Calculated,
        FixedList,
        MultipleChoice,
    }

    /// <summary>
    /// The constructor turns null arguments into empty strings, so Value and Label are never null.
    /// </summary>
    public sealed class MorphParameterValueListItem
    {
        public string Value { get; }
        public string Label { get; }


        public MorphParameterValueListItem(string value, string label)
        {
            this.Value = value ?? string.Empty;
            this.Label = label ?? string.Empty;
        }
    }

    /// <summary>
    /// The protected constructor is the only place the kind tag is set, and each nested subclass
    /// passes its matching member, so the tag agrees with the runtime type: new Text() reports
    /// MorphParameterType.Text.
    /// </summary>
    public abstract class MorphParameter
    {
        public MorphParameterType MorphParameterType { get; }
        public string Name { get; set; } = string.Empty;
        public string Note { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;
        /// <summary>
        /// Nothing here keeps StringValue in step with a subclass's typed Value; they are set
        /// separately.
        /// </summary>
        public string StringValue { get; set; } = string.Empty;

        protected MorphParameter(MorphParameterType morphParameterType)
        {
            this.MorphParameterType = morphParameterType;
        }

        public sealed class FilePath : MorphParameter
        {
            public string Value { get; set; } = String.Empty;
            public FilePath() : base(MorphParameterType.FilePath)
            {
            }
        }
        public sealed class Text : MorphParameter
        {
            public string Value { get; set; } = String.Empty;
            public Text() : base(MorphParameterType.Text)
            {
            }
        }
        public sealed class Checkbox : MorphParameter
        {
            /// <summary>
            /// Nullable, so null is a third state besides true and false; the default is false.
            /// </summary>
            public bool? Value { get; set; } = false;
            public Checkbox() : base(MorphParameterType.Checkbox)
            {
            }
        }
        public sealed class FolderPath : MorphParameter
        {
            public string Value { get; set; } = String.Empty;
            public FolderPath() : base(MorphParameterType.FolderPath)
            {
            }
        }
        public sealed class Date : MorphParameter
        {
            /// <summary>
            /// Starts as null rather than a date, unlike the string-valued kinds, which start
            /// empty.
            /// </summary>
            public DateTime? Value { get; set; } = null;
            public Date() : base(MorphParameterType.Date)
            {
            }
        }
        /// <summary>
        /// Has no typed Value, so the base StringValue is its only value field.
        /// </summary>
        public sealed class Calculated : MorphParameter
        {
            public Calculated() : base(MorphParameterType.Calculated)
            {
            }
        }
        public sealed class FixedList : MorphParameter
        {
            public string Value { get; set; } = string.Empty;
            /// <summary>
            /// Value is a single string here, while Values holds the value/label items.
            /// </summary>
            public MorphParameterValueListItem[] Values { get; set; } = Array.Empty< MorphParameterValueListItem>();
            public FixedList() : base(MorphParameterType.FixedList)
            {
            }
        }
        public sealed class MultipleChoice : MorphParameter
        {
            /// <summary>
            /// Unlike FixedList, Value is an array, starting empty, so several entries can be held
            /// at once.
            /// </summary>
            public string[] Value { get; set; } = Array.Empty<string>();
            public MorphParameterValueListItem[] Values { get; set; } = Array.Empty<MorphParameterValueListItem>();
            public string SeparatorString { get; set; } = string.Empty;
            public MultipleChoice() : base(MorphParameterType.MultipleChoice)
            {
            }
        }
    }
}
