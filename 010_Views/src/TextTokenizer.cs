internal sealed class TextTokenizer : TextBuffer {
    public TextTokenizer() {
    }
    public TextTokenizer(string text) : base(text) {
    }
    public TextTokenizer(char c) : base(c) {
    }
    /// <summary>
    /// Splits the text into runs of letter-or-digit characters and runs of everything else, e.g.
    /// "ab, c" gives "ab", ", " and "c". Empty text gives an empty list.
    /// </summary>
    public System.Collections.Generic.List<PositionedText> Tokenize() {
        System.Collections.Generic.List<PositionedText> tokens = new System.Collections.Generic.List<PositionedText>();
        bool previousIsWord = false;
        PositionedText current = null;
        for (int i = 0; i < Text.Length; i++) {
            char c = Text[i];
            bool isWord = char.IsLetterOrDigit(c);
            if (current == null || isWord != previousIsWord) {
                current = new PositionedText();
                // The line number field holds the token's start index in the text, and the column
                // number the exclusive end index after the last character.
                current.SetLineNumber(i);
                tokens.Add(current);
            }
            current.Text += c;
            current.SetColumnNumber(i + 1);
            previousIsWord = isWord;
        }
        return tokens;
    }
    /// <summary>
    /// Returns the first token whose end, counted from the start of the text, reaches the position,
    /// so a position on a boundary matches the token ending there. Returns null when the position
    /// lies past all text.
    /// </summary>
    public static PositionedText FindTokenAt(System.Collections.Generic.List<PositionedText> tokens, int position) {
        PositionedText found = null;
        int offset = 0;
        foreach (PositionedText token in tokens) {
            if (offset + token.Text.Length >= position) {
                found = token;
                break;
            }
            offset += token.Text.Length;
        }
        return found;
    }
}
