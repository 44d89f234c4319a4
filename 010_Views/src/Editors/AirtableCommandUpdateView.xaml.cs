/*
 * A WPF editor view for an Airtable update command. LoadFromCommand copies the command's row mode,
 * typecast flag and column mapping mode into selectors and a toggle. ReportChanges records a
 * checkpoint in a ButtonState for each value that differs from the command, and ApplyToCommand
 * writes the control values back. In Assisted mapping mode a mapping panel is filled from a
 * connector, a resolved table name and the command's saved mappings. SetCommand, Action and
 * SetLayoutHost must be set before loading, because the visibility helpers call the layout host's
 * SetMaxHeight.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Engine;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    /// <summary>
    /// Interaction logic for AirtableCommandUpdateView.xaml
    /// </summary>
    internal sealed partial class AirtableCommandUpdateView : IDisposable
    {
        /// <summary>
        /// True only while LoadFromCommand pushes command values into the controls, so
        /// ReportChanges and Switched ignore the control events this raises.
        /// </summary>
        private bool Silent = false;
        /// <summary>
        /// Set only after LoadMappingsAsync has loaded the command's mappings into a panel that
        /// reported data. It is cleared when the connector or table changes or the mode leaves
        /// Assisted, so the next load runs again.
        /// </summary>
        private bool Switch = false;
        private AirtableCommandUpdate Command;
        private ActionEditorControl control;

        public AirtableCommandUpdateView()
        {
            this.InitializeComponent();
        }

        public AirtableCommandAction Action { get; set; }

        public AirtableCommandUpdate GetCommand()
        {
            return this.Command;
        }

        public void SetCommand(AirtableCommandUpdate value)
        {
            this.Command = value;
        }

        public ActionEditorControl GetLayoutHost()
        {
            return this.control;
        }

        public void SetLayoutHost(ActionEditorControl value)
        {
            this.control = value;
        }

        /// <summary>
        /// Does nothing until both the command and the action are set.
        /// </summary>
        public void LoadFromCommand()
        {
            if (this.GetCommand() == null || this.Action == null)
            {
                return;
            }

            this.Silent = true;

            // Setting the mode selector can raise Switched; with Silent set, that handler returns
            // early and leaves the mapping panel as it is.
            this.SetRemoveNotUpdatedRowValues(this.GetCommand().RemoveNotUpdatedRowValues);
            this.SetDisableAutomaticTypecast(this.GetCommand().DisableAutomaticTypecast);
            this.SetColumnMappingMode(this.GetCommand().ColumnMappingMode);

            if (this.GetColumnMappingMode() == ExportDbColumnMappingMode.Assisted)
            {
                // Not awaited, so the mappings may arrive after Silent has been cleared.
                this.LoadMappingsAsync();
            }

            this.Silent = false;

            this.SetVisibilityAssist();
        }

        /// <summary>
        /// Only records checkpoints holding the command's value and the control's value; the
        /// command itself is changed by ApplyToCommand.
        /// </summary>
        public void ReportChanges(ButtonState hc)
        {
            if (this.Silent)
            {
                return;
            }

            if (this.GetRemoveNotUpdatedRowValues() != this.GetCommand().RemoveNotUpdatedRowValues)
            {
                hc.CreateCheckpoint(this.GetCommand(), nameof(this.GetCommand().RemoveNotUpdatedRowValues), this.GetCommand().RemoveNotUpdatedRowValues, this.GetRemoveNotUpdatedRowValues());
            }

            if (this.GetDisableAutomaticTypecast() != this.GetCommand().DisableAutomaticTypecast)
            {
                hc.CreateCheckpoint(this.GetCommand(), nameof(this.GetCommand().DisableAutomaticTypecast), this.GetCommand().DisableAutomaticTypecast, this.GetDisableAutomaticTypecast());
            }

            if (this.GetColumnMappingMode() != this.GetCommand().ColumnMappingMode)
            {
                hc.CreateCheckpoint(this.GetCommand(), nameof(this.GetCommand().ColumnMappingMode), this.GetCommand().ColumnMappingMode, this.GetColumnMappingMode());
            }

            // Mappings are compared only once Switch shows the panel was filled from the command;
            // NamePairComparer compares the two lists element by element, in order.
            if (this.GetColumnMappingMode() == ExportDbColumnMappingMode.Assisted && this.Switch)
            {
                if (!Enumerable.SequenceEqual(this.GetMappings(), this.GetCommand().ColumnMappings, new NamePairComparer()))
                {
                    hc.CreateCheckpoint(this.GetCommand(), nameof(this.GetCommand().ColumnMappings), this.GetCommand().ColumnMappings, this.GetMappings());
                }
            }
        }

        /// <summary>
        /// ColumnMappings is overwritten only in Assisted mode; in other modes the command keeps
        /// its earlier mappings.
        /// </summary>
        public void ApplyToCommand()
        {
            this.GetCommand().RemoveNotUpdatedRowValues = this.GetRemoveNotUpdatedRowValues();
            this.GetCommand().DisableAutomaticTypecast = this.GetDisableAutomaticTypecast();

            this.GetCommand().ColumnMappingMode = this.GetColumnMappingMode();

            if (this.GetCommand().ColumnMappingMode == ExportDbColumnMappingMode.Assisted)
            {
                this.GetCommand().ColumnMappings = this.GetMappings();
            }
        }

        /// <summary>
        /// Only Assisted mode can fail, when the mapping panel's validation rejects the mappings;
        /// every other mode is valid.
        /// </summary>
        public bool IsValid()
        {
            if (this.GetColumnMappingMode() == ExportDbColumnMappingMode.Assisted && !this.MappingPanel.Validate(null))
            {
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            this.MappingPanel.Dispose();
        }

        /// <summary>
        /// TableNameInput shows only in Assisted mode and only when it holds text, such as the
        /// exception message written by ResolveTableName.
        /// </summary>
        private void SetVisibility()
        {
            WpfUtil.SetVisibility(this.GetColumnMappingMode() == ExportDbColumnMappingMode.Assisted && !String.IsNullOrEmpty(this.TableNameInput.Text), this.TableNameInput);

            this.GetLayoutHost().SetMaxHeight();
        }

        private void SetVisibilityAssist()
        {
            WpfUtil.SetVisibility(this.GetColumnMappingMode() == ExportDbColumnMappingMode.Assisted, this.LoadButton, this.MappingPanel);

            this.GetLayoutHost().SetMaxHeight();
        }

        private void HidePath(object sender, EventArgs e)
        {
            this.TableNameInput.Text = String.Empty;
            this.SetVisibility();
        }

        private void UpdatePath(object sender, SearchTextEventArgs e)
        {
            this.TableNameInput.SetCheckpoint(e.GetCheckpoint(), null);
            this.SetVisibility();
        }

        private void SetPath(object sender, StringEventArgs e)
        {
            this.TableNameInput.Text = e.Value;
            this.SetVisibility();
        }

        /// <summary>
        /// Leaving Assisted mode recreates the panel and clears Switch, so switching back reloads
        /// the command's mappings through LoadMappingsAsync.
        /// </summary>
        private void Switched(object sender, StringEventArgs e)
        {
            if (this.Silent)
            {
                return;
            }

            this.SetVisibilityAssist();
            this.SetVisibility();

            if (this.GetColumnMappingMode() == ExportDbColumnMappingMode.Assisted)
            {
                this.LoadMappingsAsync();
            }
            else
            {
                this.MappingPanel.DisposeAndCreate();
                this.Switch = false;
            }
        }

        private void Connect(object sender, RoutedEventArgs e)
        {
            this.LoadMappingsAsync();
        }

        /// <summary>
        /// Switch is cleared before the new connector is loaded, so the next LoadMappingsAsync
        /// loads the saved mappings into the panel again.
        /// </summary>
        public void SetConnector(AirtableDataConnector value)
        {
            this.Switch = false;
            this.MappingPanel.Load(value, false);
        }

        /// <summary>
        /// Resolves the table name against the parameters and the action's first input; an unset or
        /// empty name loads a null table. On success the input text is cleared, so the finally step
        /// hides it.
        /// </summary>
        public void ResolveTableName(TypifiedText value, ParameterCollection parameters)
        {
            try
            {
                this.Switch = false;

                String path = value.HasValue ? value.GetTextValue(parameters, this.Action?.FirstInput) : String.Empty;
                if (!String.IsNullOrEmpty(path))
                {
                    this.MappingPanel.Load(new DbTable(path), false);
                }
                else
                {
                    this.MappingPanel.Load(null, false);
                }

                this.TableNameInput.Text = String.Empty;
            }
            catch (Exception x)
            {
                // Shows the failure message in the table name box; the finally step then shows
                // that box in Assisted mode.
                this.TableNameInput.Text = x.Message;
            }
            finally
            {
                this.SetVisibility();
            }
        }

        /// <summary>
        /// The mode is checked only before the await. The command's mappings are loaded only while
        /// Switch is clear. Switch is set only when HasDataAsync returned true, so a panel without
        /// data gets the mappings again on the next call.
        /// </summary>
        public async void LoadMappingsAsync()
        {
            if (this.GetColumnMappingMode() == ExportDbColumnMappingMode.Assisted)
            {
                bool required = await this.MappingPanel.HasDataAsync();
                if (!this.Switch)
                {
                    this.MappingPanel.LoadMappings(this.GetCommand().ColumnMappings, this.Action.FirstInput);
                    if (required)
                    {
                        this.Switch = true;
                    }
                }
            }
        }

        private bool GetRemoveNotUpdatedRowValues()
        {
            // Index 1 means values in rows that were not updated are removed; any other index
            // reads as false.
            return this.RowModeSelector.SelectedIndex == 1;
        }

        private void SetRemoveNotUpdatedRowValues(bool value)
        {
            this.RowModeSelector.SelectedIndex = value ? 1 : 0;
        }

        private bool GetDisableAutomaticTypecast()
        {
            // Checked means automatic typecasting is disabled, matching the command's flag
            // directly.
            return this.AutoTypecastToggle.IsChecked.Value;
        }

        private void SetDisableAutomaticTypecast(bool value)
        {
            this.AutoTypecastToggle.IsChecked = value;
        }

        private ExportDbColumnMappingMode GetColumnMappingMode()
        {
            // The selector's item order must match the ExportDbColumnMappingMode values, because
            // the index is cast straight to the enum and back.
            return (ExportDbColumnMappingMode)this.MappingModeSelector.SelectedIndex;
        }

        private void SetColumnMappingMode(ExportDbColumnMappingMode value)
        {
            this.MappingModeSelector.SelectedIndex = (Int32)value;
        }

        /// <summary>
        /// Returns the panel's current mappings, which ReportChanges and ApplyToCommand compare
        /// with or copy into the command.
        /// </summary>
        private NamePairCollection GetMappings()
        {
            return this.MappingPanel.GetMappings();
        }
    }
}
