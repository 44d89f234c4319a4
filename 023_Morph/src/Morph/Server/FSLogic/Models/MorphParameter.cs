using System;
using System.Linq;
using Morph.CSContracts;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A parameter of a project as the server shows and sets it: its name, the name shown for it, its
    /// note and its value as text; each kind adds what its editor needs.
    /// </summary>
    [Serializable]
    public abstract class MorphParameter
    {
        internal readonly string name;
        internal readonly string displayName;
        internal readonly string note;
        internal readonly string stringValue;

        protected MorphParameter(string name, string displayName, string note, string stringValue)
        {
            this.name = name ?? string.Empty;
            this.displayName = displayName ?? string.Empty;
            this.note = note ?? string.Empty;
            this.stringValue = stringValue ?? string.Empty;
        }

        public string Name => name;

        public string DisplayName => displayName;

        public string Note => note;

        public string StringValue => stringValue;
    }

    /// <summary>One choice of a list parameter: the value set and the label shown.</summary>
    [Serializable]
    public sealed class MorphParameterValueListItem
    {
        public MorphParameterValueListItem(string value, string label)
        {
            Value = value ?? string.Empty;
            Label = label ?? string.Empty;
        }

        public string Value { get; }

        public string Label { get; }
    }

    [Serializable]
    public sealed class MorphParameterFilePath : MorphParameter
    {
        public MorphParameterFilePath(string name, string displayName, string note, string stringValue)
            : base(name, displayName, note, stringValue) { }

        public string Value => stringValue;
    }

    [Serializable]
    public sealed class MorphParameterFolderPath : MorphParameter
    {
        public MorphParameterFolderPath(string name, string displayName, string note, string stringValue)
            : base(name, displayName, note, stringValue) { }

        public string Value => stringValue;
    }

    [Serializable]
    public sealed class MorphParameterDate : MorphParameter
    {
        public MorphParameterDate(string name, string displayName, string note, string stringValue)
            : base(name, displayName, note, stringValue) { }
    }

    [Serializable]
    public sealed class MorphParameterCalculated : MorphParameter
    {
        public MorphParameterCalculated(string name, string displayName, string note, string stringValue)
            : base(name, displayName, note, stringValue) { }
    }

    [Serializable]
    public sealed class MorphParameterText : MorphParameter
    {
        internal readonly bool multiline;

        public MorphParameterText(string name, string displayName, string note, string stringValue, bool multiLine)
            : base(name, displayName, note, stringValue)
        {
            multiline = multiLine;
        }

        public string Value => stringValue;

        public bool MultiLine => multiline;
    }

    /// <summary>A checkbox: checked when its text is one of the true spellings (any case).</summary>
    [Serializable]
    public sealed class MorphParameterCheckbox : MorphParameter
    {
        internal static string[] trueArray = { "Y", "YES", "1", "T", "TRUE" };

        public MorphParameterCheckbox(string name, string displayName, string note, string stringValue)
            : base(name, displayName, note, stringValue) { }

        public MorphParameterCheckbox(string name, string displayName, string note, bool isChecked)
            : base(name, displayName, note, isChecked ? "TRUE" : "FALSE") { }

        public bool Checked => trueArray.Contains(stringValue.Trim().ToUpperInvariant());
    }

    [Serializable]
    public sealed class MorphParameterFixedList : MorphParameter
    {
        internal readonly MorphParameterValueListItem[] possibleValues;

        public MorphParameterFixedList(string name, string displayName, string note, string stringValue,
            MorphParameterValueListItem[] possibleValues)
            : base(name, displayName, note, stringValue)
        {
            this.possibleValues = possibleValues ?? Array.Empty<MorphParameterValueListItem>();
        }

        public string Value => stringValue;

        public MorphParameterValueListItem[] PossibleValues => possibleValues;
    }

    /// <summary>Several choices at once: the text holds the chosen values joined by the separator.</summary>
    [Serializable]
    public sealed class MorphParameterMultipleChoice : MorphParameter
    {
        internal readonly string separator;
        internal readonly MorphParameterValueListItem[] possibleValues;

        public MorphParameterMultipleChoice(string name, string displayName, string note, string stringValue,
            string separator, MorphParameterValueListItem[] possibleValues)
            : base(name, displayName, note, stringValue)
        {
            this.separator = separator ?? string.Empty;
            this.possibleValues = possibleValues ?? Array.Empty<MorphParameterValueListItem>();
        }

        public string SeparatorString => separator;

        public MorphParameterValueListItem[] PossibleValues => possibleValues;

        public string[] SelectedValues => SplitValues(stringValue, separator);

        internal static string[] SplitValues(string text, string separator) =>
            string.IsNullOrEmpty(text) ? Array.Empty<string>()
            : string.IsNullOrEmpty(separator) ? new[] { text }
            : text.Split(new[] { separator }, StringSplitOptions.None);
    }

    /// <summary>Files uploaded for a run: how many, how large and of which extensions.</summary>
    [Serializable]
    public sealed class MorphParameterUploads : MorphParameter
    {
        public MorphParameterUploads(string name, string displayName, string note, string stringValue,
            string[] allowedExtensions, bool restrictFileTypes, int maxFileCount, int minFileCount, int maxFileSizeKB)
            : base(name, displayName, note, stringValue)
        {
            AllowedExtensions = allowedExtensions ?? Array.Empty<string>();
            RestrictFileTypes = restrictFileTypes;
            MaxFileCount = maxFileCount;
            MinFileCount = minFileCount;
            MaxFileSizeKB = maxFileSizeKB;
        }

        public string[] AllowedExtensions { get; }

        public bool RestrictFileTypes { get; }

        public int MaxFileCount { get; }

        public int MinFileCount { get; }

        public int MaxFileSizeKB { get; }
    }

    /// <summary>Columns chosen from a table; in MultiValue mode the text joins them by the separator.</summary>
    [Serializable]
    public sealed class MorphParameterColumnSelector : MorphParameter
    {
        public MorphParameterColumnSelector(string name, string displayName, string note, string stringValue,
            ColumnSelectorParameterMode mode, string separatorString)
            : base(name, displayName, note, stringValue)
        {
            Mode = mode;
            SeparatorString = separatorString ?? string.Empty;
        }

        public string Value => stringValue;

        public ColumnSelectorParameterMode Mode { get; }

        public string SeparatorString { get; }

        public string[] SelectedValues => MorphParameterMultipleChoice.SplitValues(stringValue, SeparatorString);
    }

    public partial class MorphParameterUnsupported
    {
        public MorphParameterUnsupported(string name, string displayName, string note, string stringValue, System.Xml.Linq.XElement xElem)
            : base(name, displayName, note, stringValue)
        {
            this.xElem = xElem;
        }
    }

    /// <summary>What evaluating a project result table gave: the table, an error, or nothing tried.</summary>
    [Serializable]
    public abstract class ProjectResultTableEvaluationResult
    {
    }

    [Serializable]
    public sealed class ProjectResultTableEvaluationResultSuccess : ProjectResultTableEvaluationResult
    {
        public ProjectResultTableEvaluationResultSuccess(string resultTable) => ResultTable = resultTable;

        public string ResultTable { get; }
    }

    [Serializable]
    public sealed class ProjectResultTableEvaluationResultError : ProjectResultTableEvaluationResult
    {
        public ProjectResultTableEvaluationResultError(string errorMessage) => ErrorMessage = errorMessage;

        public string ErrorMessage { get; }
    }

    [Serializable]
    public sealed class ProjectResultTableEvaluationResultSkipped : ProjectResultTableEvaluationResult
    {
    }
}
