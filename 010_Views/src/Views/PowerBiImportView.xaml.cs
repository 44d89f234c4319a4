/*
 * Lets the user pick tables from a Power BI dataset. The host supplies delegates that report
 * authorization, dataset presence, dataset name and workspace id, and also supplies the connector
 * and a MetaDataset. PickInputField loads its list through LoadPreviewAsync, which calls a shared
 * PowerBiLoader, and its pick action cancels that load. RefreshConnectorState enables picking only
 * when every input is ready. The Changed event fires on user edits and is suppressed while
 * SetTypifiedText writes a value.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed partial class PowerBiImportView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// This delegate and the three below may be null. A null delegate counts as false or as a
        /// null string.
        /// </summary>
        private Func<bool> isAuthorizedFunc;
        private Func<string> datasetNameFunc;
        private Func<bool> hasDatasetFunc;
        private Func<string> workspaceIdFunc;
        private MetaDataset metaDataset;
        private bool isUpdating;
        /// <summary>
        /// One loader serves every load, so ReloadPreview can cancel whatever it has in progress.
        /// </summary>
        private readonly PowerBiLoader emptyModelPool = new PowerBiLoader();

        /// <summary>
        /// Defaults to true and is passed to the loader on every table load.
        /// </summary>
        public static readonly DependencyProperty IsPushDatasetProperty = DependencyProperty.Register(ResourceStrings.ResolveString(548650334),
            typeof(bool), typeof(PowerBiImportView), new PropertyMetadata(true));
        
        private PowerBiDataConnector dataConnector;

        private EventHandler changed;

        public PowerBiImportView()
        {
            InitializeComponent();

            PickInputField.HideListOption();
            PickInputField.SetParameterKind(HelperKind.Pick);
            PickInputField.SetTitle(ResourceStrings.ResolveString(548650383));
            PickInputField.SetPattern(ResourceStrings.ResolveString(548650430));
            PickInputField.SetDataLoader(LoadPreviewAsync);
            PickInputField.SetPickAction(ReloadPreview);
        }

        public Func<bool> GetIsAuthorized()
        {
            return isAuthorizedFunc;
        }

        public void SetIsAuthorized(Func<bool> p)
        {
            isAuthorizedFunc = p;
        }

        public Func<string> GetDatasetName()
        {
            return datasetNameFunc;
        }

        public void SetDatasetName(Func<string> p)
        {
            datasetNameFunc = p;
        }

        public Func<bool> GetHasDataset()
        {
            return hasDatasetFunc;
        }

        public void SetHasDataset(Func<bool> p)
        {
            hasDatasetFunc = p;
        }

        public Func<string> GetWorkspaceId()
        {
            return workspaceIdFunc;
        }

        public void SetWorkspaceId(Func<string> p)
        {
            workspaceIdFunc = p;
        }

        public MetaDataset GetMetaDataset()
        {
            return metaDataset;
        }

        public void SetMetaDataset(MetaDataset p)
        {
            metaDataset = p;
        }

        public bool IsPushDataset
        {
            get
            {
                return (bool)GetValue(IsPushDatasetProperty);
            }

            set
            {
                SetValue(IsPushDatasetProperty, value);
            }
        }

        public void RefreshConnectorState()
        {
            // Despite its name, this value comes from the IsAuthorized delegate. A missing
            // delegate yields false.
            var isAuthorizationNeeded = GetIsAuthorized()?.Invoke() ?? false;
            var areInputsValid = GetHasDataset()?.Invoke() ?? false;

            // All four conditions must hold: the connector is authorized, the IsAuthorized
            // delegate returns true, the HasDataset delegate returns true, and a value is present.
            bool isOk = isAuthorizationReady() && isAuthorizationNeeded && areInputsValid && GetTypifiedText() != null;
            PickInputField.SetPickEnabled(isOk);
        }

        private void OnPickInputFieldValueChanged(object sender, EventArgs e)
        {
            // While SetTypifiedText is writing, isUpdating is true, so only edits not made by that
            // method refresh the state and raise Changed.
            if (!isUpdating)
            {
                RefreshConnectorState();
                RaiseChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns null unless the connector is authorized and both the dataset name and the
        /// workspace id are non-null. Otherwise it returns the loader's result.
        /// </summary>
        public async Task<Tuple<IEnumerable, Exception>> LoadPreviewAsync()
        {
            if (isAuthorizationReady())
            {
                string datasetName = GetDatasetName()?.Invoke();
                if (datasetName != null)
                {
                    string workspaceId = GetWorkspaceId()?.Invoke();
                    if (workspaceId != null)
                    {
                        return await emptyModelPool.LoadSemanticTablesAsync(dataConnector, datasetName, workspaceId, IsPushDataset);
                    }
                }
            }

            return null;
        }

        public void ReloadPreview()
        {
            if (emptyModelPool != null)
            {
                // Cancels the loader's semantic-table load that is in progress.
                emptyModelPool.CancelSemanticTables();
            }

        }

        public TypifiedText GetTypifiedText()
        {
            return PickInputField.TypifiedText;
        }

        public void SetTypifiedText(TypifiedText p)
        {
            // The flag stays set across the write so that the field's value-changed handler
            // neither refreshes nor raises Changed. The state is then refreshed once afterwards.
            isUpdating = true;

            PickInputField.SetValueWithColumns(p, GetMetaDataset());
            isUpdating = false;

            RefreshConnectorState();
        }

        public GridLength PaneWidth
        {
            get
            {
                return PaneColumn.Width;
            }

            set
            {
                PaneColumn.Width = value;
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
                // Changing the connector changes whether picking is allowed, so the state is
                // recomputed right away.
                dataConnector = value;
                RefreshConnectorState();
            }
        }

        private bool isAuthorizationReady()
        {
            return dataConnector != null && dataConnector.WasAuthorized;
        }

        /// <summary>
        /// Adds the handler without a lock. It combines the handler with a snapshot of the list and
        /// stores the result only if the field still holds that snapshot. If another thread
        /// replaced the list meanwhile, CompareExchange returns the newer list and the loop tries
        /// again with it.
        /// </summary>
        public void AddChangedHandler(EventHandler p)
        {
            EventHandler eventHandler2;
            EventHandler eventHandler = changed;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, p);
                eventHandler = Interlocked.CompareExchange(ref changed, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        /// <summary>
        /// Removes the handler with the same retry loop as AddChangedHandler, using
        /// Delegate.Remove.
        /// </summary>
        public void RemoveChangedHandler(EventHandler p)
        {
            EventHandler eventHandler2;
            EventHandler eventHandler = changed;
            do
            {
                eventHandler2 = eventHandler;
                EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, p);
                eventHandler = Interlocked.CompareExchange(ref changed, value, eventHandler2);
            }
            while (eventHandler != eventHandler2);
        }

        protected void RaiseChanged(EventArgs e)
        {
            // With no handlers attached, raising the event does nothing.
            changed?.Invoke(this, e);
        }
    }
}
