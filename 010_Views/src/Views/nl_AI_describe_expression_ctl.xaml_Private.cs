/*
 * Private helpers shared by the assistant's handlers: they set button states from the generating
 * flag and the history cursor, and read or replace the prompt text.
 */
#nullable enable annotations

using System;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
namespace Views
{
    internal sealed partial class ExpressionAssistant : System.Windows.Controls.UserControl
    {
        private void SetButtonsEnabledStates()
        {
            WpfUtil.EnableControls(!m_generatingExpression, ExpressionEditor, SaveButton);
            // Previous is enabled when an entry exists before the cursor, and Next when one exists
            // after it. With 3 entries and the cursor at 2, Previous is on and Next is off.
            WpfUtil.EnableControls(!m_generatingExpression && RecentStringList.IsValidIndex(c_expressionCursorPosition - 1), PreviousButton);
            WpfUtil.EnableControls(!m_generatingExpression && RecentStringList.IsValidIndex(c_expressionCursorPosition + 1), NextButton);
        }

        private string GetPromptText()
        {
            // Trimmed, so the prompt stored in history, removed from it and sent for generation
            // has no leading or trailing whitespace.
            return ExpressionTextBox.Text.Trim();
        }

        private void ReplaceCurrentExpressionWithCursorTextTarget(string text)
        {
            ExpressionTextBox.Text = text;
        }

    }

}
