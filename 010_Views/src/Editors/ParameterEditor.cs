/*
 * WPF control that hosts an editor for one parameter, chosen by the parameter's type. Setting the
 * Parameter dependency property calls ApplyParameter, which stores the parameter, remembers its
 * value for HasChanged and rebuilds the grid content. Text, date, file path, folder path and
 * calculated parameters get a dedicated editor whose changes are forwarded to handlers added
 * through AddValueChanged. Any other type, or null, gets a read-only text box with a message
 * beneath it, and then SetValueText, SetParameterChoices, SetPlaceholder and Commit do nothing
 * while Validate and HasChanged return fixed results.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed class ParameterEditor : UserControl
    {
        private Grid gridContent;
        private TextBox contentTextBox;
        private TextBlock messageTextBlock;
        private ParameterEditorBase clientControl;
        private ParameterBase parameter;
        private EventHandler ClientValueChangedHandler;
        private string initialValue = string.Empty;

        public ParameterEditor()
        {
            gridContent = new Grid();

            // Row 0 holds the editor or text box, and row 1 holds the message that only the
            // fallback case adds.
            WpfUtil.AddGridRows(gridContent, new GridLength[] { new GridLength(1, GridUnitType.Auto), GridLength.Auto });

            Content = gridContent;
        }

        /// <summary>
        /// The property binds two-way by default, and every change, including one to null, goes
        /// through OnSomeValueChanged to ApplyParameter.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register(StringTable.Get(1647303823), typeof(ParameterBase), typeof(ParameterEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSomeValueChanged));

        private void CalcCreateClientParameterControl()
        {
            // Clearing first keeps an earlier editor or earlier fallback controls from staying
            // next to the new ones.
            gridContent.Children.Clear();

            clientControl = null;

            if (parameter is TextParameter)
            {
                clientControl = new TextParameterEditor(false);
            }
            else if (parameter is DateParameter)
            {
                clientControl = new DateParameterEditor(false);
            }
            else if (parameter is FilePathParameter)
            {
                clientControl = new FilePathParameterEditor(false);
            }
            else if (parameter is FolderPathParameter)
            {
                clientControl = new FolderPathParameterEditor(false);
            }
            else if (parameter is CalculatedParameter)
            {
                clientControl = new CalculatedParameterEditor(true);
            }

            if (clientControl != null)
            {
                clientControl.Height = 24;
                clientControl.SetParameter(parameter);
                // Hooked after SetParameter, so only edits made from here on reach the handlers
                // registered through AddValueChanged.
                clientControl.AddChangedHandler((sender, e) => RaiseValueChanged(e));
                WpfUtil.AddToGrid(clientControl, gridContent, 0, 0, 1, 1);
                return;
            }

            // Reached when the type matched none of the branches, including a null parameter; the
            // box then gets a null Text and shows nothing.
            contentTextBox = ControlFactory.CreateTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, null, false);
            contentTextBox.IsReadOnly = true;
            contentTextBox.Text = parameter?.Value;
            WpfUtil.AddToGrid(contentTextBox, gridContent, 0, 0, 1, 1);
            messageTextBlock = ControlFactory.CreateTextBlock(GL(StringTable.Get(1647170547)), new Thickness(0, 5, 0, 0), HorizontalAlignment.Stretch,
                                                              VerticalAlignment.Center, false, true, false);
            WpfUtil.AddToGrid(messageTextBlock, gridContent, 0, 1, 1, 1);
        }

        public void SetValueText(string value)
        {
            if (clientControl != null)
            {
                clientControl.SetValueText(value);
            }
        }

        public void SetParameterChoices(ParameterCollection parameters)
        {
            if (clientControl != null)
            {
                clientControl.SetParameterChoices(parameters);
            }
        }

        public void SetPlaceholder(string text)
        {
            if (clientControl != null)
            {
                clientControl.SetFormulaText(text);
            }
        }

        public bool Validate()
        {
            // With no dedicated editor there is nothing to validate, so the fallback counts as
            // valid.
            return clientControl == null || clientControl.ValidateInput(null);
        }

        public void Commit()
        {
            clientControl?.WriteToParameter();
        }

        public bool HasChanged()
        {
            // Compares against the value captured in ApplyParameter: a parameter loaded with 10
            // and edited to 12 reports true, and one edited back to 10 reports false. Without a
            // dedicated editor this returns false.
            return clientControl != null && clientControl.Value != initialValue;
        }

        private static void OnSomeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ParameterEditor)d).ApplyParameter((ParameterBase)e.NewValue);
        }

        public ParameterBase Parameter
        {
            get { return (ParameterBase)GetValue(ParameterProperty); }
            set { SetValue(ParameterProperty, value); }
        }

        public void ApplyParameter(ParameterBase value)
        {
            parameter = value;
            initialValue = parameter?.Value;
            CalcCreateClientParameterControl();
        }

        public void AddValueChanged(EventHandler handler)
        {
            // The combined delegate is stored only if the field still holds the value read. If
            // another thread changed it in the meantime, CompareExchange returns that newer value
            // and the loop retries with it.
            EventHandler current = ClientValueChangedHandler;
            EventHandler former;
            do
            {
                former = current;
                EventHandler updated = (EventHandler)Delegate.Combine(former, handler);
                current = Interlocked.CompareExchange(ref ClientValueChangedHandler, updated, former);
            }
            while (current != former);
        }

        public void RemoveValueChanged(EventHandler handler)
        {
            // Same retry loop as AddValueChanged, using Delegate.Remove; removing a handler that
            // is not registered leaves the list unchanged.
            EventHandler current = ClientValueChangedHandler;
            EventHandler former;
            do
            {
                former = current;
                EventHandler updated = (EventHandler)Delegate.Remove(former, handler);
                current = Interlocked.CompareExchange(ref ClientValueChangedHandler, updated, former);
            }
            while (current != former);
        }

        protected void RaiseValueChanged(EventArgs e)
        {
            // The field is read once through ?., so a concurrent removal of the last handler
            // cannot lead to a call on null.
            ClientValueChangedHandler?.Invoke(this, e);
        }

        private string GL(string name)
        {
            return Localizer.Localize(this, name);
        }
    }
}
