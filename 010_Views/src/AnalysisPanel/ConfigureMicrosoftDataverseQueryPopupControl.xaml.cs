/*
 * Lets the user pick the table name for a Dataverse import command in a popup. The constructor
 * wires the entity panel's drop-down to LoadEntitiesAsync and its cancel hook to CancelLoading.
 * ApplyLocationState copies the command's EntityName into the panel, builds a driver from the
 * connector provider, and enables the panel only once the connector reports that it was
 * authorized. SetTokenAttributes records a token attribute when the panel text differs from the
 * command, and ApplyTokenAttributes writes the panel text back into the command.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MicrosoftDataverse;

namespace AnalysisPanel
{
    internal sealed partial class DataverseImportWindow : ImportCommandWindowBase
    {
        /// <summary>
        /// This is null when no connector was returned or driver creation threw; LoadEntitiesAsync
        /// then returns an empty result.
        /// </summary>
        private MicrosoftDataverseDriver dataverseDriver;
        private MicrosoftDataverseDataConnector dataverseConnector;
        /// <summary>
        /// Each drop-down load gets its own token source, and a new load cancels and disposes the
        /// previous one.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public DataverseImportWindow(ImportMicrosoftDataverseCommandEntityAttributes importAttributes) : base(importAttributes)
        {
            this.InitializeComponent();
            this.entityImportPanel.Reset();
            this.entityImportPanel.SetSearchType(SearchMode.Pick);
            this.entityImportPanel.SetTitle("Table");
            this.entityImportPanel.SetGetListForDropDown(this.LoadEntitiesAsync);
            this.entityImportPanel.SetOnGetListForDropDownCancelled(this.CancelLoading);
        }

        public ImportMicrosoftDataverseCommandEntityAttributes GetCommand()
        {
            return (ImportMicrosoftDataverseCommandEntityAttributes)this.GetTaskAttributes();
        }

        public override void ApplyLocationState()
        {
            // CreateDriver must run before UpdateVisibility, which reads the connector that
            // CreateDriver sets.
            this.SetQueryTextBoxValue(this.GetCommand().EntityName.Clone());
            this.CreateDriver();
            this.UpdateVisibility();
        }

        public override void SetTokenAttributes(PropertyChangeList tokenAttribs)
        {
            // A change is recorded only when the name really differs, and both the old name and
            // the new name are passed.
            if (!this.GetQueryTextBoxValue().Equals(this.GetCommand().EntityName))
            {
                tokenAttribs.SetTokenAttribute(this.GetCommand(),
                    nameof(ImportMicrosoftDataverseCommandEntityAttributes.EntityName),
                    this.GetCommand().EntityName,
                    this.GetQueryTextBoxValue());
            }
        }

        public override void ApplyTokenAttributes()
        {
            this.GetCommand().EntityName = this.GetQueryTextBoxValue();
        }

        public override bool DoHasErrors()
        {
            if (!this.entityImportPanel.ErrorIfNothingIsSelected("Please specify a table", null)) { return false; }
            return true;
        }

        public override void UpdateVisibility()
        {
            this.entityImportPanel.SetEnabled(this.dataverseConnector != null && this.dataverseConnector.WasAuthorized);
        }

        public override void CreateDriver()
        {
            try
            {
                // The driver is cleared first, so a null connector never leaves the driver from an
                // earlier call in place.
                this.dataverseDriver = null;
                this.dataverseConnector = this.GetConnectorProvider().Invoke();

                if (this.dataverseConnector != null)
                {
                    this.dataverseDriver = new MicrosoftDataverseDriver(this.dataverseConnector);
                }
            }
            catch (Exception)
            {
                // The driver is reset before the exception is rethrown, so it stays null, and the
                // caller still receives the exception.
                this.dataverseDriver = null;
                throw;
            }
        }

        /// <summary>
        /// The result is (list, null) on success, (null, exception) on failure, and (null, null)
        /// when there is no driver or the load was cancelled.
        /// </summary>
        private async Task<Tuple<IEnumerable, Exception>> LoadEntitiesAsync()
        {
            if (this.dataverseDriver != null)
            {
                try
                {
                    this.CancelLoading();
                    this.cancellationTokenSource?.Dispose();
                    this.cancellationTokenSource = new CancellationTokenSource();

                    // Table names are sorted in their default order; a null or empty list is
                    // turned into an exception, so the panel receives an error rather than an
                    // empty list.
                    var list = (await this.dataverseDriver.ImportEntities(this.cancellationTokenSource.Token)).OrderBy(b => b).ToList();
                    if (CollectionUtil.IsListNullOrEmpty(list))
                    {
                        throw new Exception("This database is empty.");
                    }

                    return new Tuple<IEnumerable, Exception>(list, null);
                }
                catch (OperationCanceledException)
                {
                    // Ignore
                }
                catch (Exception e1)
                {
                    return new Tuple<IEnumerable, Exception>(null, e1);
                }
            }
            return new Tuple<IEnumerable, Exception>(null, null);
        }

        private void CancelLoading()
        {
            this.cancellationTokenSource?.Cancel();
        }

        private TypifiedText GetQueryTextBoxValue()
        {
            return this.entityImportPanel.TypifiedText;
        }

        private void SetQueryTextBoxValue(TypifiedText typifiedText)
        {
            this.entityImportPanel.SetTypifiedText(typifiedText, TextChangeSource);
        }
    }
}
