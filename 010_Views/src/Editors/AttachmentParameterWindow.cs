/*
 * Shows a modal dialog in which the user edits attachment parameter values, one editor per
 * non-calculated parameter. ShowParameterDialog hands the window the caller's parameter list and
 * value list, then shows it. When the window loads, FillParameterFields builds the editors and
 * fills each one with the stored value of the same name. On OK, ReadOutParameterValues validates
 * every editor and writes the values back into the caller's list, which the dialog then returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts.Boards.Issues;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Parameters;

namespace Editors
{   internal sealed partial class AttachmentParameterWindow : DialogWindowBase
    {
        /// <summary>
        /// Full parameter list from the caller, calculated ones included; it must be set before the
        /// window loads because editors are built from it on load.
        /// </summary>
        private List<ParameterBase> parameters;
        /// <summary>
        /// The caller's list itself, updated in place on OK and returned by ShowParameterDialog; it
        /// is searched by name when editors are filled and read out.
        /// </summary>
        private List<IssueAttachmentParameterValue> attachmentValues;

        public AttachmentParameterWindow()
        {
            this.InitializeComponent();
        }

        public List<ParameterBase> GetParameters()
        {
            return this.parameters;
        }

        private void SetParameters(List<ParameterBase> value)
        {
            this.parameters = value;
        }

        public List<IssueAttachmentParameterValue> GetAttachmentValues()
        {
            return this.attachmentValues;
        }

        private void SetAttachmentValues(List<IssueAttachmentParameterValue> value)
        {
            this.attachmentValues = value;
        }

        /// <summary>
        /// Switches from content sizing to manual sizing with a resize grip, so the user can resize
        /// the dialog.
        /// </summary>
        protected override void OnInitialized(EventArgs d)
        {
            base.OnInitialized(d);
            this.SizeToContent = SizeToContent.Manual;
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
        }

        /// <summary>
        /// The editors are built here, on load, so the parameters and attachment values set before
        /// ShowDialog are the ones shown.
        /// </summary>
        private void OnLoaded(object d, RoutedEventArgs e)
        {
            WpfUtil.RemoveWindowMaximizeButton((Window)this);
            WpfUtil.RemoveWindowMinimizeButton((Window)this);
            this.FillParameterFields();
        }

        private void OnKeyDown(object d, KeyEventArgs e)
        {
        }

        private void OnValueChanged(object d, EventArgs e)
        {
        }

        /// <summary>
        /// Setting DialogResult to true closes the modal window; when validation fails the dialog
        /// stays open so the user can correct input.
        /// </summary>
        private void OnOk(object d, RoutedEventArgs e)
        {
            if (!this.ReadOutParameterValues())
                return;
            this.DialogResult = new bool?(true);
        }

        /// <summary>
        /// Stops at the first editor whose Validate returns false; an empty panel counts as valid.
        /// </summary>
        private bool Validate()
        {
            foreach (ParameterEditor2 parameterEditor in this.parameterPanel.Children.OfType<ParameterEditor2>())
            {
                if (!parameterEditor.Validate(null))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Handlers are detached from old editors before the panel is cleared, so discarded editors
        /// no longer call into this window. A null parameter list leaves the panel empty. The
        /// ParameterCollection of non-calculated parameters is also handed to each editor as its
        /// context. The stored value is written into the caller's ParameterBase before the editor
        /// receives it, so that object changes even if the dialog is cancelled. ValueChanged is
        /// attached only after Parameter is assigned, so that assignment cannot raise
        /// OnValueChanged.
        /// </summary>
        private void FillParameterFields()
        {
            foreach (ParameterEditor2 parameterValuesControl in this.parameterPanel.Children.OfType<ParameterEditor2>())
            {
                parameterValuesControl.ValueChanged -= new EventHandler(this.OnValueChanged);
                parameterValuesControl.KeyDown -= new KeyEventHandler(this.OnKeyDown);
            }
            this.parameterPanel.Children.Clear();
            if (this.GetParameters() == null)
                return;
            ParameterCollection parameterCollection = new ParameterCollection(this.GetParameters().Where<ParameterBase>(d => !d.IsCalculated));
            foreach (ParameterBase key in parameterCollection)
            {
                ParameterEditor2 i9 = ParameterValuesControl.CreateForParameter(key, parameterCollection);
                i9.SetProjectFilePath(Morph.Global.Project?.FilePath);
                i9.Margin = new Thickness(10.0, 5.0, 10.0, 10.0);
                i9.KeyDown += new KeyEventHandler(this.OnKeyDown);
                this.parameterPanel.Children.Add((UIElement)i9);
                // SingleOrDefault throws when two stored values share a name, so names in the
                // attachment list must be unique; with no match the parameter keeps its current
                // value.
                IssueAttachmentParameterValue attachmentParameterValue = this.GetAttachmentValues().SingleOrDefault<IssueAttachmentParameterValue>(d => d.Name == key.Name);
                if (attachmentParameterValue != null)
                    key.Value = attachmentParameterValue.Value;
                i9.Parameter = key;
                i9.ValueChanged += new EventHandler(this.OnValueChanged);
            }
        }

        /// <summary>
        /// Returns false without touching the list when any editor fails validation. Otherwise each
        /// editor that has a parameter either updates the stored value with the same name or
        /// appends a new name/value entry, so the list grows by one for each parameter not yet
        /// stored.
        /// </summary>
        private bool ReadOutParameterValues()
        {
            if (!this.Validate())
                return false;
            foreach (ParameterEditor2 parameterValuesControl in this.parameterPanel.Children.OfType<ParameterEditor2>())
            {
                ParameterBase parameter = parameterValuesControl.Parameter;
                if (parameter != null)
                {
                    IssueAttachmentParameterValue attachmentParameterValue = this.GetAttachmentValues().SingleOrDefault<IssueAttachmentParameterValue>((Func<IssueAttachmentParameterValue, bool>)(d => d.Name == parameter.Name));
                    if (attachmentParameterValue != null)
                        attachmentParameterValue.Value = parameterValuesControl.Value;
                    else
                        this.GetAttachmentValues().Add(new IssueAttachmentParameterValue()
                        {
                            Name = parameter.Name,
                            Value = parameter.Value
                        });
                }
            }
            return true;
        }

        /// <summary>
        /// d is the parameter list, e the value list and s the owner window. The result is e
        /// itself, modified, only when ShowDialog returns true: true gives e, while false or null,
        /// for example from closing the window, gives null.
        /// </summary>
        public static List<IssueAttachmentParameterValue> ShowParameterDialog(List<ParameterBase> d, List<IssueAttachmentParameterValue> e, Window s)
        {
            AttachmentParameterWindow attachmentParameterWindow = new AttachmentParameterWindow();
            attachmentParameterWindow.SetParameters(d);
            attachmentParameterWindow.SetAttachmentValues(e);
            attachmentParameterWindow.Owner = s;
            AttachmentParameterWindow parameterWindow = attachmentParameterWindow;
            bool? nullable = parameterWindow.ShowDialog();
            bool flag = true;
            if (nullable.GetValueOrDefault() == flag & nullable.HasValue)
                return parameterWindow.GetAttachmentValues();
            return (List<IssueAttachmentParameterValue>)null;
        }
    }
}
