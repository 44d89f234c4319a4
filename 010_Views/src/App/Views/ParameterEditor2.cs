/*
 * Hosts a value editor chosen by the runtime type of a ParameterBase. Setting the Parameter
 * dependency property, or calling SetParameter, stores the parameter, captures its value as the
 * original and rebuilds the grid. The grid then holds a typed editor for text, date, file path,
 * folder path and calculated parameters, and a read-only text box with a message for any other
 * type. The public Set, Commit and validation methods forward to the typed editor and do nothing
 * when the fallback is shown.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;

namespace App.Views
{
    /// <summary>
    /// Represents the Value editor control within editors in use in the UI that takes as input, an item of type ParameterBase.
    /// </summary>
    internal sealed class ParameterEditor2 : UserControl
    {

        #region Dependency Property definations

        /// <summary>
        /// Property to hold the Parameter. Every time the property changes, an editor
        /// matching the type of the Parameter passed is created.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register(StringResources.bcp(1620350835), typeof(ParameterBase), typeof(ParameterEditor2), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnParameterPropertyChanged));

        /// <summary>
        /// Runs on every change of the property, so each new parameter replaces the whole editor
        /// instead of updating the existing one.
        /// </summary>
        private static void OnParameterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            ParameterEditor2 editorControl = (ParameterEditor2)d;
            editorControl.SetParameter((ParameterBase)args.NewValue);
        }

        /// <summary>
        /// Gets or sets the Parameter.
        /// </summary>
        public ParameterBase Parameter
        {
            get { return (ParameterBase)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Two auto-sized rows; BuildEditor clears its children each time it runs.
        /// </summary>
        private System.Windows.Controls.Grid grid;
        private TextBox valueTextBox;
        private TextBlock messageTextBlock;
        private ParameterEditorBase editor;
        private ParameterBase parameter;
        private EventHandler changed;
        /// <summary>
        /// Null while the current parameter is null.
        /// </summary>
        private string originalValue = String.Empty;
        #endregion

        #region Constructors

        public ParameterEditor2()
        {
            grid = new System.Windows.Controls.Grid();

            WpfUtil.AddGridRows(grid, new GridLength(1, GridUnitType.Auto), GridLength.Auto);

            Content = grid;
        }
        #endregion

        #region Methods
        private void BuildEditor()
        {
            // Clearing the grid and nulling the editor first ensures an earlier editor neither
            // stays visible nor keeps receiving forwarded calls after a rebuild that falls back to
            // the text box.
            grid.Children.Clear();
            editor = null;

            // The checks run in this order and the first match wins; a null parameter matches none
            // of them and gets the fallback.
            if (parameter is TextParameter)
            {
                editor = new TextParameterEditor(false);
            }
            else if (parameter is DateParameter)
            {
                editor = new DateParameterEditor(false);
            }
            else if (parameter is FilePathParameter)
            {
                editor = new FilePathParameterEditor(false);
            }
            else if (parameter is FolderPathParameter)
            {
                editor = new FolderPathParameterEditor(false);
            }
            else if (parameter is CalculatedParameter)
            {
                editor = new CalculatedParameterEditor(true);
            }

            if (editor != null)
            {
                // Typed editors get a fixed height of 24, the same height passed when the fallback
                // text box is created.
                editor.Height = 24;
                editor.hig(parameter);

                WpfUtil.AddToGrid(editor, grid, 0, 0, 1, 1);
            }
            else
            {
                valueTextBox = ControlFactory.dbv(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
                valueTextBox.IsReadOnly = true;
                // A null parameter shows an empty string instead of null.
                valueTextBox.Text = parameter == null ? String.Empty : parameter.Value;

                WpfUtil.AddToGrid(valueTextBox, grid, 0, 0, 1, 1);

                messageTextBlock = ControlFactory.dby(LocalizeText(StringResources.bcp(1620409754)), new Thickness(0, 5, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false);

                WpfUtil.AddToGrid(messageTextBlock, grid, 0, 1, 1, 1);
            }
        }

        public void SetEditorValue(string value)
        {
            if (editor != null)
            {
                editor.__n20c1b369345593739cd746ab(value);
            }
        }

        public void SetEditorParameters(ParameterCollection parameters)
        {
            if (editor != null)
            {
                editor.__nd49afe127d638460f7354b32(parameters);
            }
        }

        public void SetEditorDefault(string value)
        {
            if (editor != null)
            {
                editor.__n692326e98bdb6f9c13128de1(value);
            }
        }

        /// <summary>
        /// With no typed editor there is nothing to validate, so the fallback counts as valid.
        /// </summary>
        public bool IsEditorValid()
        {
            if (editor == null)
                return true;

            return editor.__n2a8b9bd05550fb80566036f7(null);
        }

        public void CommitEditor()
        {
            if (editor != null)
            {
                editor.__nc1cc993e49e3b00c2b2e9356();
            }
        }

        public bool HasChanged()
        {
            // False whenever the fallback is shown; otherwise the editor's value is compared as a
            // string with the value captured in SetParameter.
            return editor != null && editor.Value != originalValue;
        }

        /// <summary>
        /// Sets only the field, not the Parameter dependency property, so a direct call leaves
        /// Parameter and any binding on it unchanged.
        /// </summary>
        public void SetParameter(ParameterBase value)
        {
            parameter = value;
            originalValue = parameter == null ? null : parameter.Value;

            BuildEditor();
        }

        /// <summary>
        /// Lock-free add: reads the delegate, builds the combined list and swaps it in only if the
        /// field still holds what was read, retrying when another thread changed it in between.
        /// </summary>
        public void AddChanged(EventHandler handler)
        {
            EventHandler current;
            EventHandler previous;

            current = changed;

            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref changed, combined, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Same retry loop as AddChanged, but with Delegate.Remove; removing a handler that is not
        /// subscribed leaves the list unchanged.
        /// </summary>
        public void RemoveChanged(EventHandler handler)
        {
            EventHandler current;
            EventHandler previous;

            current = changed;

            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref changed, remaining, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Used to raise the Changed event.
        /// </summary>
        protected void OnChanged(EventArgs e)
        {
            if (changed != null)
                changed(this, e);
        }

        /// <summary>
        /// Maps a null localization result to an empty string.
        /// </summary>
        protected string LocalizeText(string text)
        {
            return Localizer.Localize(this, text) ?? String.Empty;
        }
        #endregion
    }
}
