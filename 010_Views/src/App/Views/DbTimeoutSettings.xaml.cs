using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using System;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// UserControl for displaying a the configuration of a Query based DataConnector, such as a SQLConnection.
    /// </summary>
    internal sealed partial class DbTimeoutSettings : UserControl
    {
        /// <summary>
        /// The DataConnector to use for initializing the control.
        /// </summary>
        private DbDataConnectorBase dataConnector;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbTimeoutSettings"/> UserControl.
        /// </summary>
        public DbTimeoutSettings()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Populates the UI control with the values contained within the DataConnector.
        /// </summary>
        private void PopulateData()
        {
            // With no connector, the text boxes keep their current values.
            if (dataConnector != null)
            {
                this.SelectTimeout = dataConnector.SelectTimeout;
                this.CommandTimeout = dataConnector.CommandTimeout;
                this.ExportTimeout = dataConnector.ExportTimeout;
            }
        }

        /// <summary>
        /// Populates the given DataConnector with the settings in the DbTimeoutSettings user control.
        /// </summary>
        public void PopulateDataConnector()
        {
            // Writes back to the connector given to Init. Without a prior Init with a non-null
            // connector, the first assignment below throws NullReferenceException.
            this.PopulateDataConnector(dataConnector);
        }

        /// <summary>
        /// Populates the given DataConnector with the settings in the DbTimeoutSettings user control.
        /// </summary>
        /// <param name="dataConnector">DataConnectorBase instance.</param>
        public void PopulateDataConnector(DbDataConnectorBase dataConnector)
        {
            // Run TestData first, because the getters read GetValueAsIntWhole().Value with no
            // check of their own.
            dataConnector.SelectTimeout = this.SelectTimeout;
            dataConnector.CommandTimeout = this.CommandTimeout;
            dataConnector.ExportTimeout = this.ExportTimeout;
        }

        /// <summary>
        /// Tests the value of the controls are valid.
        /// </summary>
        /// <param name="setErrorText">Callback for setting the error.</param>
        /// <returns>True for valid controls, otherwise False</returns>
        public bool TestData(Action setErrorText)
        {
            // Fields are checked in the order select, command, export. The first failure returns
            // at once, so setErrorText reports only that field's error.
            if (!this.SelectTimeout_TextBox.TestWholeNumberGreaterThan(MorphResources.SQL_Info_Group_1_TITLE, setErrorText))
            {
                return false;
            }

            if (!this.CommandTimeout_TextBox.TestWholeNumberGreaterThan(MorphResources.SQL_Info_Group_2_TITLE, setErrorText))
            {
                return false;
            }

            if (!this.ExportTimeout_TextBox.TestWholeNumberGreaterThan(MorphResources.SQL_Info_Group_3_TITLE, setErrorText))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets or sets the select timeout option of SQLConnection.
        /// </summary>
        private int SelectTimeout
        {
            get { return this.SelectTimeout_TextBox.GetValueAsIntWhole().Value; }
            // Every int converts to decimal exactly, so no value is rounded on display.
            set { this.SelectTimeout_TextBox.Value = (decimal)value; }
        }

        /// <summary>
        /// Gets or sets the command timeout option of SQLConnection.
        /// </summary>
        private int CommandTimeout
        {
            get { return this.CommandTimeout_TextBox.GetValueAsIntWhole().Value; }
            set { this.CommandTimeout_TextBox.Value = (decimal)value; }
        }

        /// <summary>
        /// Gets or sets the export timeout option of SQLConnection.
        /// </summary>
        private int ExportTimeout
        {
            get { return this.ExportTimeout_TextBox.GetValueAsIntWhole().Value; }
            set { this.ExportTimeout_TextBox.Value = (decimal)value; }
        }

        /// <summary>
        /// Gets the DataConnector used for initializing the control.
        /// </summary>
        public DbDataConnectorBase GetDataConnector()
        {
            return this.dataConnector;
        }

        /// <summary>
        /// Initialized the control with the values to populate it.
        /// </summary>
        /// <param name="dataConnector">The DataConnector containing the values.</param>
        public void Init(DbDataConnectorBase dataConnector)
        {
            this.dataConnector = dataConnector;
            // PopulateData reads the field, so the field must be assigned before this call.
            this.PopulateData();
        }
    }
}
