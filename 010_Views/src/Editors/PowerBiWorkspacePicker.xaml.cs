/*
 * Wraps a text editor in pick-only mode whose list of workspace names is loaded by
 * PowerBiWorkspaceView.LoadWorkspaceNamesAsync, using the data connector and cancellation source
 * factory assigned to this control. Picking is enabled only while a connector is set and reports
 * it was authorized. The enabled state is refreshed whenever the connector, the text or the
 * typified text changes. User edits raise ValueChanged, while SetTypifiedText suppresses that
 * through a flag. GetTextValue resolves the typified text against module parameters and the meta
 * dataset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using System.Windows.Controls.Primitives;
using System.Reflection;
using System.Runtime.CompilerServices;
using Morph.CSContracts.DataConnectors;
using static Morph.Global;
using System.Threading;
namespace Editors
{
    /// <summary>
    /// Interaction logic for PowerBiWorkspacePicker
    /// </summary>
    internal sealed partial class PowerBiWorkspacePicker : UserControl
    {
        private Func<CancellationTokenSource> cancellationSourceFactory;

        /// <summary>
        /// TypifiedText Dataset
        /// </summary>
        private MetaDataset metaDataset;

        private PowerBiDataConnector dataConnector;

        public PowerBiWorkspacePicker()
        {
            InitializeComponent();
            TextEditor.DisableTyping();
            TextEditor.SetPickMode(PickMode.Pick);
            TextEditor.SetPickerCaption(LocalizedStrings.Get(977428806));
            // The lambda reads dataConnector and the factory each time items load, not at
            // construction, so values assigned after the constructor still take effect.
            TextEditor.SetItemsLoader(async () => await PowerBiWorkspaceView.LoadWorkspaceNamesAsync(dataConnector, GetCancellationSourceFactory(), this));
        }

        public Func<CancellationTokenSource> GetCancellationSourceFactory()
        {
            return cancellationSourceFactory;
        }

        public void SetCancellationSourceFactory(Func<CancellationTokenSource> value)
        {
            cancellationSourceFactory = value;
        }

        public MetaDataset GetMetaDataset()
        {
            return metaDataset;
        }

        public void SetMetaDataset(MetaDataset value)
        {
            metaDataset = value;
        }

        /// <summary>
        /// has a value been entered?
        /// </summary>
        /// <returns>true or false</returns>
        public bool CanConnect()
        {
            return TextEditor.Validate(LocalizedStrings.Get(977428750), null);
        }
        
        public void UpdateEnabledState()
        {
            TextEditor.SetPickEnabled(IsAuthorized());
        }

        /// <summary>
        /// Get value
        /// </summary>
        /// <returns>string</returns>
        public string GetTextValue()
        {
            try
            {
                // Resolution uses whatever meta dataset was last passed to SetMetaDataset, or null
                // if none was set.
                var value = TextEditor.TypifiedText.GetTextValue(Module.Parameters, GetMetaDataset());
                // Null and empty text are treated alike: a dialog is shown and null is returned,
                // so callers cannot tell an empty value from a failure.
                if (string.IsNullOrEmpty(value))
                {
                    DialogHelper.Show("null d", this);
                    return null;
                }
                return value;
            }
            catch (Exception ex)
            {
                DialogHelper.Show("failed to retrieve text value: " + ex.Message, this);
            }
            return null;
        }

        /// <summary>
        /// While this is true, PowerBiTextBoxChanged skips its work, so editor changes made by
        /// SetTypifiedText do not raise ValueChanged.
        /// </summary>
        private bool m_bIgnoreRedoUpdate = false;
        private void PowerBiTextBoxChanged(object o, EventArgs e)
        {
            if (!m_bIgnoreRedoUpdate)
            {
                UpdateEnabledState();
                OnValueChanged(EventArgs.Empty);
            }
        }

        public bool HasTypifiedValue()
        {
            // The null check comes first so that an editor without typified text gives false
            // instead of throwing.
            return GetTypifiedText() != null && GetTypifiedText().HasValue;
        }


        public TypifiedText GetTypifiedText()
        {
            return TextEditor.TypifiedText;
        }

        public void SetTypifiedText(TypifiedText value)
        {
            m_bIgnoreRedoUpdate = true;
            TextEditor.SetTypifiedText(value, GetMetaDataset());
            m_bIgnoreRedoUpdate = false;
            // The change handler was suppressed above, so the pick enablement is refreshed
            // explicitly here.
            UpdateEnabledState();
        }

        public GridLength LabelWidth
        {
            get
            {
                return LabelColumn.Width;
            }
            set
            {
                LabelColumn.Width = value;
            }
        }

        public PowerBiDataConnector DataConnector
        {
            get
            {
                return dataConnector;
            }
            set
            {
                dataConnector = value;
                // A newly assigned, already authorized connector enables picking at once, and
                // assigning null disables it.
                UpdateEnabledState();
            }
        }

        private bool IsAuthorized()
        {
            // A missing connector counts as unauthorized.
            return dataConnector != null && dataConnector.WasAuthorized;
        }

        public event EventHandler ValueChanged;

        protected void OnValueChanged(EventArgs e)
        {
            // With no subscribers the event is null, and the call is skipped.
            ValueChanged?.Invoke(this, e);
        }
    }
}
