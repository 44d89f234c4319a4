using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Morph.FSContracts;

namespace Morph.CSContracts.Suggestions
{
    // The twelve checks SuggestionRunner runs on a column, each told by its name: what it looks for is read off the
    // name, the counts are rows.

    /// <summary>Text values that are phone numbers (digits with the usual separators, 7 to 15 digits).</summary>
    public sealed class PhoneNumberSuggestion : Suggestion
    {
        private static readonly Regex Pattern = new Regex(@"^\+?[\d\s().\-/]+$", RegexOptions.Compiled);

        public PhoneNumberSuggestion(Field field) : base(field) { }

        protected override bool HasIssue(Cell cell)
        {
            string text = TextOf(cell);
            if (text == null || !Pattern.IsMatch(text.Trim()))
                return false;
            int digits = text.Count(char.IsDigit);
            return digits >= 7 && digits <= 15 && text.Any(c => !char.IsDigit(c));
        }

        public override string Message => $"{Values} look like phone numbers";

        public override string Description => "Phone numbers are written with different separators; bring them to one form before comparing or joining on them.";
    }

    /// <summary>Values that equal another value of the column but for letter case and surrounding spaces.</summary>
    public sealed class SuspiciousDuplicateSuggestion : Suggestion
    {
        public SuspiciousDuplicateSuggestion(Field field) : base(field) { }

        protected override int CountIssues(CancellationToken cancellationToken)
        {
            // The distinct texts grouped by their normalized form; a group of two or more spellings is suspicious.
            var spellings = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
            foreach (Cell cell in Field.GetUniqueValues(cancellationToken))
            {
                string text = TextOf(cell);
                if (string.IsNullOrWhiteSpace(text))
                    continue;
                string key = text.Trim().ToLowerInvariant();
                if (!spellings.TryGetValue(key, out var set))
                    spellings[key] = set = new HashSet<string>(StringComparer.Ordinal);
                set.Add(text);
            }
            var suspicious = new HashSet<string>(spellings.Values.Where(s => s.Count > 1).SelectMany(s => s), StringComparer.Ordinal);
            if (suspicious.Count == 0)
                return 0;
            int count = 0;
            for (int row = 0; row < Field.Length; row++)
            {
                if ((row & 0xFFF) == 0)
                    cancellationToken.ThrowIfCancellationRequested();
                string text = TextOf(Field[row]);
                if (text != null && suspicious.Contains(text))
                    count++;
            }
            return count;
        }

        public override string Message => $"{Values} differ from another value only in letter case or spaces";

        public override string Description => "Values that are written differently but mean the same are counted, grouped and joined as different values.";
    }

    /// <summary>Numbers with a fractional part in a column whose numbers are mostly whole.</summary>
    public sealed class SuspiciousFractionalSuggestion : Suggestion
    {
        public SuspiciousFractionalSuggestion(Field field) : base(field) { }

        protected override int CountIssues(CancellationToken cancellationToken)
        {
            int whole = 0, fractional = 0;
            for (int row = 0; row < Field.Length; row++)
            {
                if ((row & 0xFFF) == 0)
                    cancellationToken.ThrowIfCancellationRequested();
                if (Field[row] is Cell.Number number)
                {
                    if (number.Item == decimal.Truncate(number.Item)) whole++;
                    else fractional++;
                }
            }
            return fractional < whole ? fractional : 0;
        }

        public override string Message => $"{Values} have decimals where most numbers of the column are whole";

        public override string Description => "A few numbers with decimals among whole numbers often come from a wrong decimal separator or a typing error.";
    }

    /// <summary>Numbers of the sign that is the exception in the column (a few negatives among positives, or the reverse).</summary>
    public sealed class SuspiciousPositiveNegativeSuggestion : Suggestion
    {
        public SuspiciousPositiveNegativeSuggestion(Field field) : base(field) { }

        protected override int CountIssues(CancellationToken cancellationToken)
        {
            int positive = 0, negative = 0;
            for (int row = 0; row < Field.Length; row++)
            {
                if ((row & 0xFFF) == 0)
                    cancellationToken.ThrowIfCancellationRequested();
                if (Field[row] is Cell.Number number)
                {
                    if (number.Item > 0) positive++;
                    else if (number.Item < 0) negative++;
                }
            }
            return Math.Min(positive, negative) < Math.Max(positive, negative) ? Math.Min(positive, negative) : 0;
        }

        public override string Message => $"{Values} have the sign that few numbers of the column have";

        public override string Description => "A few negative numbers among positive ones, or the reverse, are often errors in the source data.";
    }

    /// <summary>Text values holding control characters (tabs, line breaks and other non-printing characters).</summary>
    public sealed class SystemCharactersSuggestion : Suggestion
    {
        public SystemCharactersSuggestion(Field field) : base(field) { }

        protected override bool HasIssue(Cell cell) => TextOf(cell)?.Any(char.IsControl) == true;

        public override string Message => $"{Values} contain control characters";

        public override string Description => "Tabs, line breaks and other non-printing characters are invisible in the table but break exports and comparisons.";
    }

    /// <summary>Text values that are numbers written in exponential notation (1.5E+10).</summary>
    public sealed class TextAsExponentialNumberSuggestion : Suggestion
    {
        private static readonly Regex Pattern = new Regex(@"^[+-]?\d+(\.\d+)?[eE][+-]?\d+$", RegexOptions.Compiled);

        public TextAsExponentialNumberSuggestion(Field field) : base(field) { }

        protected override bool HasIssue(Cell cell)
        {
            string text = TextOf(cell)?.Trim();
            return text != null && Pattern.IsMatch(text);
        }

        public override string Message => $"{Values} are numbers in exponential notation stored as text";

        public override string Description => "Numbers stored as text are sorted and compared as text; exponential notation often hides long identifiers that lost digits.";
    }

    /// <summary>Text values that are numbers (with a point as decimal separator).</summary>
    public sealed class TextNumberSuggestion : Suggestion
    {
        public TextNumberSuggestion(Field field) : base(field) { }

        protected override bool HasIssue(Cell cell)
        {
            string text = TextOf(cell)?.Trim();
            return !string.IsNullOrEmpty(text)
                   && decimal.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _);
        }

        public override string Message => $"{Values} are numbers stored as text";

        public override string Description => "Numbers stored as text are sorted and compared as text and cannot be summed; convert the column to numbers.";
    }

    /// <summary>Text values that are numbers with a comma as decimal separator (1,5).</summary>
    public sealed class TextNumberWithCommaSuggestion : Suggestion
    {
        private static readonly Regex Pattern = new Regex(@"^[+-]?\d+,\d+$", RegexOptions.Compiled);

        public TextNumberWithCommaSuggestion(Field field) : base(field) { }

        protected override bool HasIssue(Cell cell)
        {
            string text = TextOf(cell)?.Trim();
            return text != null && Pattern.IsMatch(text);
        }

        public override string Message => $"{Values} are numbers with a decimal comma stored as text";

        public override string Description => "Numbers written with a decimal comma are read as text; convert them with the comma as decimal separator.";
    }

    /// <summary>Text values with two or more spaces in a row.</summary>
    public sealed class TextWithRepeatingSpacesSuggestion : Suggestion
    {
        public TextWithRepeatingSpacesSuggestion(Field field) : base(field) { }

        protected override bool HasIssue(Cell cell) => TextOf(cell)?.Contains("  ", StringComparison.Ordinal) == true;

        public override string Message => $"{Values} contain repeated spaces";

        public override string Description => "Repeated spaces are hard to see and make equal-looking values differ.";
    }

    /// <summary>Text values that end with white space.</summary>
    public sealed class TrailingSpaceSuggestion : Suggestion
    {
        public TrailingSpaceSuggestion(Field field) : base(field) { }

        protected override bool HasIssue(Cell cell)
        {
            string text = TextOf(cell);
            return !string.IsNullOrEmpty(text) && char.IsWhiteSpace(text[text.Length - 1]) && !string.IsNullOrWhiteSpace(text);
        }

        public override string Message => $"{Values} end with spaces";

        public override string Description => "Trailing spaces are invisible but make equal-looking values differ in comparisons, lookups and joins.";
    }

    /// <summary>Text values that consist of white space only.</summary>
    public sealed class WhitespaceSuggestion : Suggestion
    {
        public WhitespaceSuggestion(Field field) : base(field) { }

        protected override bool HasIssue(Cell cell)
        {
            string text = TextOf(cell);
            return !string.IsNullOrEmpty(text) && string.IsNullOrWhiteSpace(text);
        }

        public override string Message => $"{Values} hold only spaces";

        public override string Description => "Values of spaces only look empty but are not counted as empty.";
    }

    /// <summary>Text values wrapped in quotes ("value" or 'value').</summary>
    public sealed class WrappedInQuotesSuggestion : Suggestion
    {
        public WrappedInQuotesSuggestion(Field field) : base(field) { }

        protected override bool HasIssue(Cell cell)
        {
            string text = TextOf(cell)?.Trim();
            return text != null && text.Length >= 2
                   && (text[0] == '"' && text[text.Length - 1] == '"' || text[0] == '\'' && text[text.Length - 1] == '\'');
        }

        public override string Message => $"{Values} are wrapped in quotes";

        public override string Description => "Quotes around values usually come from a text file read with the wrong quote setting.";
    }
}
