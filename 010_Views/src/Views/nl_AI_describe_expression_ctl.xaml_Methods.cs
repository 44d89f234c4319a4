/*
 * Event handlers of the expression assistant: they forward prompt focus to the host, open help,
 * clear the prompt, step through RecentStringList with the shared cursor and start generation.
 * Each handler that changes the cursor or the prompt calls SetButtonsEnabledStates afterwards, so
 * Previous and Next match the new position.
 */
#nullable enable annotations

using System;
using System.Windows;
using System.Windows.Input;

using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed partial class ExpressionAssistant : System.Windows.Controls.UserControl
    {
        private void m_txtExpressionPrompt_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            OnFocusChanged(EventArgs.Empty);
        }
        private void m_btnHelp_Click(object sender, RoutedEventArgs e)
        {
            Global.OpenDescribeExpressionsHelpPage();
        }

        private void m_btnClearText_Click(object sender, RoutedEventArgs e)
        {
            // Removes the current prompt from history before clearing it, then puts the cursor
            // past the last entry, as the constructor does.
            RecentStringList.Remove(GetPromptText());

            c_expressionCursorPosition = RecentStringList.Count();

            ExpressionTextBox.Clear();

            SetButtonsEnabledStates();
        }

        private void m_btnLeftExpression_Click(object sender, RoutedEventArgs e)
        {
            // Clamped at 0, so pressing Previous on the oldest entry reloads that entry.
            if (c_expressionCursorPosition > 0)
            {
                c_expressionCursorPosition--;
            }

            ReplaceCurrentExpressionWithCursorTextTarget(RecentStringList.Get(c_expressionCursorPosition));

            SetButtonsEnabledStates();
        }

        private void m_btnRightExpression_Click(object sender, RoutedEventArgs e)
        {
            // Clamped at the last index, Count - 1.
            if (c_expressionCursorPosition < RecentStringList.Count() - 1)
            {
                c_expressionCursorPosition++;
            }

            ReplaceCurrentExpressionWithCursorTextTarget(RecentStringList.Get(c_expressionCursorPosition));

            SetButtonsEnabledStates();
        }

        /// <summary>
        /// Exceptions escaping an async void handler cannot be observed by the caller, so they are
        /// reported here through GenerationFailed.
        /// </summary>
        private async void m_btnAskAI_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await GenerateExpressionAsync();
            }
            catch (Exception ex)
            {
                OnGenerationFailed(ex, string.Empty);
            }
        }
    }

}
