using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;

internal static class TextEditHelper
{
    /// <summary>
    /// Inserts a closing counterpart after the caret only for the two recognised quote characters
    /// and only when the caret is at the end or before a space; false tells the caller to handle
    /// the key normally.
    /// </summary>
    public static bool ApplyQuote(TextBox textBox, string text)
    {
        if (HelperUtil.IsOneOf(text, new object[] { ResourceStrings.ResolveString(548513655), ResourceStrings.ResolveString(548609330) }))
        {
            int caretIndex = textBox.CaretIndex;
            // Substring at the caret index is valid up to and including the text length, so a
            // caret at the end gives an empty rest.
            string rest = textBox.Text.Substring(caretIndex);
            if (string.IsNullOrEmpty(rest) || rest.Substring(0, 1) == ResourceStrings.ResolveString(548604189))
            {
                string insertion = string.Empty;
                if (text == ResourceStrings.ResolveString(548513655))
                {
                    insertion = ResourceStrings.ResolveString(548513647);
                }
                else if (text == ResourceStrings.ResolveString(548609330))
                {
                    insertion = ResourceStrings.ResolveString(548513638);
                }
                textBox.Text = textBox.Text.Insert(caretIndex, insertion);
                // Caret lands one past its old position, inside the inserted pair; the caret is
                // placed assuming that one-character step.
                textBox.CaretIndex = caretIndex + 1;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same rule for the expression editor, but the whole text after the caret must equal the
    /// separator, not just start with it.
    /// </summary>
    public static bool ApplyQuote(Views.ExpressionEditor editor, string text)
    {
        if (HelperUtil.IsOneOf(text, new object[] { ResourceStrings.ResolveString(548513655), ResourceStrings.ResolveString(548609330) }))
        {
            string after = editor.GetTextAfterCaret();
            if (string.IsNullOrEmpty(after) || after == ResourceStrings.ResolveString(548604189))
            {
                if (text == ResourceStrings.ResolveString(548513655))
                {
                    text += ResourceStrings.ResolveString(548627618);
                }
                else if (text == ResourceStrings.ResolveString(548609330))
                {
                    text += ResourceStrings.ResolveString(548609322);
                }
                editor.InsertText(text);
                // Moving left by one places the caret between the typed character and its appended
                // partner.
                editor.SendKey(Key.Left, false, false);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tokens in this set get a separator added on each side that already has neighbouring text,
    /// unless that side is exactly the separator; at an empty start or end no padding is added.
    /// </summary>
    public static bool ApplyPadding(Views.ExpressionEditor editor, string text)
    {
        string[] paddedTokens = new string[]
        {
            ResourceStrings.ResolveString(548628680),
            ResourceStrings.ResolveString(548645800),
            ResourceStrings.ResolveString(548576570),
            ResourceStrings.ResolveString(548612952),
            ResourceStrings.ResolveString(548578187),
            ResourceStrings.ResolveString(548513565),
            ResourceStrings.ResolveString(548513556),
            ResourceStrings.ResolveString(548538013),
            ResourceStrings.ResolveString(548513546),
            ResourceStrings.ResolveString(548513538),
            ResourceStrings.ResolveString(548513594),
            ResourceStrings.ResolveString(548513585),
            ResourceStrings.ResolveString(548513576)
        };
        // Any text outside the set returns false and is left for normal handling.
        if (paddedTokens.Contains(text))
        {
            string before = editor.GetTextBeforeCaret();
            bool padBefore = !string.IsNullOrEmpty(before) && before != ResourceStrings.ResolveString(548604189);
            string after = editor.GetTextAfterCaret();
            bool padAfter = !string.IsNullOrEmpty(after) && after != ResourceStrings.ResolveString(548604189);
            if (padBefore)
            {
                text = ResourceStrings.ResolveString(548604189) + text;
            }
            if (padAfter)
            {
                text += ResourceStrings.ResolveString(548604189);
            }
            editor.InsertText(text);
            return true;
        }
        return false;
    }
}
