/*
 * Hosts a parameter editor for choosing a Power BI workspace. Its data loader asks PowerBiLoader
 * for workspaces using the current connector, and picking is enabled only while that connector
 * reports WasAuthorized. User edits refresh that state and raise DataSourceChanged, while
 * SetTypifiedText sets isUpdating so programmatic changes raise no event. ResolveTextValue
 * evaluates the editor's text against module parameters and the meta dataset, reports failures in
 * an error dialog and returns null in that case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;

namespace Views
{
    /// <summary>
    /// Interaction logic for PowerBiPreviewControl.xaml
    /// </summary>
    internal sealed class PowerBiPreviewControl : UserControl, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// A single loader serves both the editor's data loader and CancelLoad, so cancelling
        /// affects the same workspace request.
        /// </summary>
        private readonly PowerBiLoader loader = new PowerBiLoader();

        internal ColumnDefinition detailsColumn;

        internal ParameterEditor2 parameterEditor;

        public PowerBiPreviewControl()
        {
            InitializeComponent();
            parameterEditor.HideListOption();
            parameterEditor.SetParameterKind(HelperKind.Pick);
            parameterEditor.SetTitle(ResourceStrings.ResolveString(548650250));
            parameterEditor.SetPattern(ResourceStrings.ResolveString(548650293));
            // The local function reads the dataConnector field on each load, so a connector set
            // after construction is the one used.
            parameterEditor.SetDataLoader(delegate
            {
                async Task<Tuple<IEnumerable, Exception>> result()
                {
                    return await loader.LoadWorkspacesAsync(dataConnector);
                }
                return result();
            });
            // Choosing a value cancels any workspace load still running.
            parameterEditor.SetPickAction(CancelLoad);
        }

        private MetaDataset metaDataset;

        public MetaDataset GetMetaDataset()
        {
            return metaDataset;
        }

        public event EventHandler DataSourceChanged;

        protected void OnDataSourceChanged(EventArgs b)
        {
            this.DataSourceChanged?.Invoke(this, b);
        }

        public void SetMetaDataset(MetaDataset b)
        {
            metaDataset = b;
        }

        public void UpdateAuthorizationState()
        {
            parameterEditor.SetPickEnabled(IsAuthorized());
        }

        public string ResolveTextValue()
        {
            try
            {
                // A null or empty result and any exception are both shown to the user, and null is
                // returned, so callers should treat null as a failure already reported.
                string text = parameterEditor.TypifiedText.GetTextValue(Global.Module.Parameters, GetMetaDataset());
                if (string.IsNullOrEmpty(text))
                {
                    MessageDialogs.ShowError(ResourceStrings.ResolveString(548650140), this);
                    return null;
                }

                return text;
            }
            catch (Exception ex)
            {
                Exception ex2 = ex;
                MessageDialogs.ShowError(ResourceStrings.ResolveString(548650165) + ex2.Message, this);
                return null;
            }
        }

        private void OnParameterValueChanged(object b, EventArgs d)
        {
            // Set only inside SetTypifiedText, so programmatic updates neither refresh the pick
            // state here nor raise DataSourceChanged.
            if (!isUpdating)
            {
                UpdateAuthorizationState();
                OnDataSourceChanged(EventArgs.Empty);
            }
        }

        public bool HasTypifiedText()
        {
            // No editor text counts as no value; otherwise the text's own HasValue decides.
            if (GetTypifiedText() != null)
            {
                return GetTypifiedText().HasValue;
            }

            return false;
        }

        public TypifiedText GetTypifiedText()
        {
            return parameterEditor.TypifiedText;
        }

        public void SetTypifiedText(TypifiedText b)
        {
            // The flag spans only SetValueWithColumns; the pick state is refreshed explicitly
            // after it, and DataSourceChanged is not raised.
            isUpdating = true;
            parameterEditor.SetValueWithColumns(b, GetMetaDataset());
            isUpdating = false;
            UpdateAuthorizationState();
        }

        private bool isUpdating;

        private bool _contentLoaded;

        public GridLength DetailsWidth
        {
            get
            {
                return detailsColumn.Width;
            }
            set
            {
                detailsColumn.Width = value;
            }
        }

        private PowerBiDataConnector dataConnector;

        public PowerBiDataConnector DataConnector
        {
            get
            {
                return dataConnector;
            }
            set
            {
                dataConnector = value;
                // Changing the connector re-evaluates authorization, so the pick button follows
                // the new connector at once.
                UpdateAuthorizationState();
            }
        }

        private bool IsAuthorized()
        {
            if (dataConnector != null)
            {
                // Without a connector picking stays disabled.
                return dataConnector.WasAuthorized;
            }
            return false;
        }

        public void CancelLoad()
        {
            loader?.CancelWorkspaces();
        }

        [DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (!_contentLoaded)
            {
                _contentLoaded = true;
                System.Uri resourceLocator = new System.Uri(ResourceStrings.ResolveString(548650047), System.UriKind.Relative);
                global::System.Windows.Application.LoadComponent(this, resourceLocator);
            }
        }

        [DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal global::System.Delegate CreateEventHandler(global::System.Type delegateType, string handler)
        {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                this.detailsColumn = ((global::System.Windows.Controls.ColumnDefinition)(target));
                return;
            case 2:
                this.parameterEditor = ((ParameterEditor2)(target));
                // Only the editor's ValueChanged is wired here; it drives OnParameterValueChanged.
                this.parameterEditor.ValueChanged += new global::System.EventHandler(this.OnParameterValueChanged);
                return;
            }
            this._contentLoaded = true;
        }
    }
}
