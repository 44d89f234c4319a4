/*
 * User control that shows and edits the select and command timeouts of a database connector.
 * SetConnector stores the connector and copies its timeouts into the two number boxes.
 * ValidateTimeouts checks both boxes. SaveTimeouts or ApplyTimeouts then writes the boxes back to
 * the stored connector or to any given one.
 */
namespace Editors
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Interaction logic for hoConnectorControllerTimeouts.xaml
    /// </summary>
    internal sealed partial class DbTimeoutEditor : UserControl
    {
        /// <summary>
        /// Connector whose timeouts are shown. SaveTimeouts writes back to it.
        /// </summary>
        private DbDataConnectorBase _dbConnector;

        public DbTimeoutEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing while no connector is set, leaving the boxes as they are.
        /// </summary>
        private void UpdateUIFromConnectorTimeouts()
        {
            if (_dbConnector != null)
            {
                UpdateUIFromConnectorOnSelectTimeout(_dbConnector.SelectTimeout);
                UpdateUIFromConnectorUpdateTimeout(_dbConnector.CommandTimeout);
            }
        }

        public void SaveTimeouts()
        {
            ApplyTimeouts(_dbConnector);
        }

        /// <summary>
        /// Writes to the connector passed in, which need not be the stored one. Call
        /// ValidateTimeouts first, because both getters read .Value of a nullable box result.
        /// </summary>
        public void ApplyTimeouts(DbDataConnectorBase connector)
        {
            connector.SelectTimeout = GetSelectTimeoutFromUI();
            connector.CommandTimeout = GetUpdateTimeoutFromUI();
        }

        /// <summary>
        /// Stops at the first invalid box, checking the select timeout before the command timeout.
        /// updateMethod is passed on to each box's validation unchanged.
        /// </summary>
        public bool ValidateTimeouts(Action updateMethod)
        {
            if (!this.SelectTimeoutBox.Validate("Select timeout is not a valid number", null, updateMethod))
            {
                return false;
            }

            if (!this.CommandTimeoutBox.Validate("Command timeout is not a valid number", null, updateMethod))
            {
                return false;
            }

            return true;
        }

        private int GetSelectTimeoutFromUI()
        {
            // Reading .Value throws when the box holds no number, so this relies on
            // ValidateTimeouts having passed.
            return this.SelectTimeoutBox.ToIntOrNull().Value;
        }

        private void UpdateUIFromConnectorOnSelectTimeout(int value)
        {
            this.SelectTimeoutBox.Value = value;
        }

        private int GetUpdateTimeoutFromUI()
        {
            return this.CommandTimeoutBox.ToIntOrNull().Value;
        }

        private void UpdateUIFromConnectorUpdateTimeout(int value)
        {
            this.CommandTimeoutBox.Value = value;
        }

        public DbDataConnectorBase GetConnector()
        {
            return _dbConnector;
        
        
        }

        public void SetConnector(DbDataConnectorBase value)
        {
            _dbConnector = value;
            // Setting the connector immediately shows its timeouts. A null connector is stored but
            // leaves the boxes unchanged.
            UpdateUIFromConnectorTimeouts();
        }
    }
}
