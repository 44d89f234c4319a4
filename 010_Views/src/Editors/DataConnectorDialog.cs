/*
 * Modal picker for a DataConnectorBase. SelectConnector sets the table list and the read-only flag
 * before ShowDialog, OnLoaded hands the list to TableSelector, and picking an entry stores the
 * connector and closes the dialog with true. Any other way of closing the dialog makes
 * SelectConnector return null.
 */
using Morph.CSContracts.DataConnectors;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Editors
{
    // Dialog für die Auswahl des DataConnector aus einer Bibliothek
    internal sealed partial class DataConnectorDialog : DialogWindow
    {
        private DataConnectorBase connector;

        private bool readOnly;

        /// <summary>
        /// Must be set before the window loads, because OnLoaded passes it to TableSelector at that
        /// point.
        /// </summary>
        private List<ConnectorInfo> tables;

        // Konstruktor
        public DataConnectorDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        public DataConnectorBase GetConnector()
        {
            return connector;
        }
        public void SetConnector(DataConnectorBase value)
        {
            connector = value;
        }

        public bool GetReadOnly()
        {
            return readOnly;
        }
        public void SetReadOnly(bool value)
        {
            readOnly = value;
        }

        public List<ConnectorInfo> GetTables()
        {
            return tables;
        }
        public void SetTables(List<ConnectorInfo> value)
        {
            tables = value;
        }

        // Resource eingelesen, jetzt darstellen
        private void OnLoaded(object sender, EventArgs e)
        {
            // Werte setzen
            TableSelector.SetConnectorTypes(GetTables());
        }

        // überschrieben, wenn das Fenster komplett geladen wurde
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Größen setzen. Größe ändern
            ResizeMode = ResizeMode.CanResizeWithGrip;
            // Manual sizing together with the resize grip lets the user size the window freely
            // instead of having it follow its content.
            SizeToContent = SizeToContent.Manual;
        }

        // wird gewählt
        private void OnConnectorSelected(object sender, ChangeArgs e)
        {
            // DataConnector wurde ausgewählt
            SetConnector((DataConnectorBase)e.btl());
            // Setting DialogResult closes the modal window and makes ShowDialog return true, which
            // is what SelectConnector checks.
            DialogResult = true;
        }

        // Fehler beim Einlesen der Daten
        private void OnError(object sender, ErrorEvent<Exception> e)
        {
        }

        // statische Methode für ein Modal-Fenster
        public static DataConnectorBase SelectConnector(
            List<ConnectorInfo> tables, bool readOnly)
        {
            DataConnectorDialog dlg = new DataConnectorDialog();
            dlg.SetTables(tables);
            dlg.SetReadOnly(readOnly);
            // ShowDialog returns false or null on cancel or close; only true yields the chosen
            // connector.
            if (dlg.ShowDialog() == true)
            {
                return dlg.GetConnector();
            }
            return null;
        }
    }
}
