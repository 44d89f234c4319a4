/*
 * Lets the user pick a Microsoft Dataverse entity name for an import command and writes the choice
 * back to the command's attributes. The constructor wires ConnectorHost so that its data loader
 * runs EvaluateMicrosoftDataverseEntities and its pick action cancels a running load. LoadContent
 * puts the stored name into the host, then Apply builds a driver from the connector factory, then
 * RefreshView enables picking. RefreshView must run after Apply because it reads the connector
 * that Apply sets. GetPropertyChanges reports an edited name, and ShowProperties commits it.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MicrosoftDataverse;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed partial class DataverseImportView : ImportDataverseControlBase
    {
        /// <summary>
        /// Set by Apply. It stays null when the factory yields no connector or throws, and then the
        /// loader returns (null, null).
        /// </summary>
        private MicrosoftDataverseDriver microsoftDataverseDriver;
        private MicrosoftDataverseDataConnector dataConnector;
        /// <summary>
        /// Owned by this view and replaced on each load. The pick action cancels it, which stops
        /// the load in progress.
        /// </summary>
        private CancellationTokenSource cancellationTokenSourceImportEntities;

        public DataverseImportView(ImportMicrosoftDataverseCommandEntityAttributes p)
            : base(p)
        {
            InitializeComponent();

            // The host calls the loader to fill its list. The pick action only cancels a pending
            // load.
            ConnectorHost.HideListOption();
            ConnectorHost.SetParameterKind(HelperKind.Pick);
            ConnectorHost.SetPattern(ResourceStrings.ResolveString(548568065));
            ConnectorHost.SetDataLoader(EvaluateMicrosoftDataverseEntities);
            ConnectorHost.SetPickAction(CancelCreation);
        }

        public ImportMicrosoftDataverseCommandEntityAttributes GetAttributes()
        {
            return (ImportMicrosoftDataverseCommandEntityAttributes)GetCommand();
        }

        public override void LoadContent()
        {
            // Passes a clone rather than the attribute's own instance, so edits in the host reach
            // the command only through ShowProperties.
            SetEntityName(GetAttributes().EntityName.Clone());
            Apply();
            RefreshView();
        }

        public override void GetPropertyChanges(NamedItemCollection p)
        {
            // Adds a change entry with the old and new names, but only when Equals reports a
            // difference.
            if (!GetEntityName().Equals(GetAttributes().EntityName))
            {
                p.AddItem(GetAttributes(), ResourceStrings.ResolveString(548568100), GetAttributes().EntityName, GetEntityName());
            }
        }

        public override void ShowProperties()
        {
            GetAttributes().EntityName = GetEntityName();
        }

        public override void RefreshView()
        {
            // Picking is allowed only when a connector exists and reports that it was authorized.
            ConnectorHost.SetPickEnabled(dataConnector != null && dataConnector.WasAuthorized);
        }
        public override void Apply()
        {
            try
            {
                // Cleared first so that a factory that throws or returns null leaves no driver
                // from an earlier connector.
                microsoftDataverseDriver = null;
                dataConnector = GetConnectorFactory().Invoke();

                if (dataConnector != null)
                {
                    microsoftDataverseDriver = new MicrosoftDataverseDriver(dataConnector);
                }

            }
            catch (Exception ex)
            {
                microsoftDataverseDriver = null;
            }
        }

        private async Task<Tuple<IEnumerable, Exception>> EvaluateMicrosoftDataverseEntities()
        {
            if (microsoftDataverseDriver != null)
            {
                try
                {
                    // Cancels the previous load before its source is disposed and a new one
                    // starts, so two loads never share a token.
                    CancelCreation();
                    cancellationTokenSourceImportEntities?.Dispose();
                    cancellationTokenSourceImportEntities = new CancellationTokenSource();
                    var entities = await microsoftDataverseDriver.ImportEntities(cancellationTokenSourceImportEntities.Token);
                    // Sorted with the default string comparer before being handed to the host.
                    var orderedEntities = entities.OrderBy((string q) => q).ToList();

                    // An empty result becomes an exception, so the catch below returns it as
                    // (null, error).
                    if (CollectionUtil.IsListNullOrEmpty(orderedEntities))
                    {
                        throw new Exception(ResourceStrings.ResolveString(548568164));
                    }

                    return new Tuple<IEnumerable, Exception>(orderedEntities, null);
                }
                catch (OperationCanceledException ex)
                {
                }
                catch (Exception ex2)
                {
                    return new Tuple<IEnumerable, Exception>(null, ex2);
                }
            }

            // Reached when there is no driver or the load was cancelled. Here (null, null) means
            // neither items nor an error.
            return new Tuple<IEnumerable, Exception>(null, null);
        }

        private void CancelCreation()
        {
            // Does nothing before the first load, when the source is still null.
            cancellationTokenSourceImportEntities?.Cancel();
        }

        private TypifiedText GetEntityName()
        {
            return ConnectorHost.TypifiedText;
        }

        private void SetEntityName(TypifiedText p)
        {
            // InputDataset is passed as the source of columns for the value.
            ConnectorHost.SetValueWithColumns(p, InputDataset);
        }
    }
}
