/*
 * A WPF editor for an action that extracts JSON properties from a source column.
 * ShowPropertiesOverride loads the action's settings into the controls. GetPropertyChangesOverride
 * records each setting whose control value differs from the action's, and Apply writes the control
 * values back. ctlColumnNames is given PickJsonPath as its column-name transform, which reads
 * candidate JSON paths from the first input's dataset and shows them in a picker. One cancellation
 * source is shared by path lookups and Dispose, so a new lookup or disposing the editor cancels
 * the lookup in progress.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Json;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Views;
using Cursors = System.Windows.Input.Cursors;
using Mouse = System.Windows.Input.Mouse;

namespace Morph.Actions
{
    /// <summary>
    /// Interaction logic for ExtractJsonPropertiesControl.xaml
    /// </summary>
    internal partial class ExtractJsonPropertiesActionControl : ActionEditorBase
    {
        /// <summary>
        /// Set by each path lookup in GetJsonPaths. It is cancelled by the next lookup or by
        /// Dispose.
        /// </summary>
        private CancellationTokenSource _cts;

        public ExtractJsonPropertiesActionControl()
        {
            InitializeComponent();
            // ColumnNamesMode and PathNotFoundOption cast the selected index straight to these
            // enums, so the options must appear in enum value order.
            rsColumnNamesMode.SetEnumOptionsExcept<ExtractJsonColumnNamesMode>(null);
            rsPathNotFoundOption.SetEnumOptionsExcept<JsonPathNotFoundOption>(null);
            ctlColumnNames.SetColumnNameTransform(PickJsonPath);
        }

        public ExtractJsonPropertiesAction CastedAction => (ExtractJsonPropertiesAction)Action;

        public override void ShowPropertiesOverride()
        {
            // The prevalidation label shows only while the first input is uncalculated. Without a
            // calculated, non-empty dataset, the column-names control hides values.
            WpfUtil.SetVisibility(!Action.IsFirstInputCalculated, lblPrevalidation);
            if (!Action.IsFirstInputCalculated || Action.FirstInput.Dataset.IsEmpty)
            {
                ctlColumnNames.SetShowValues(false);
            }
            ColumnName = CastedAction.ColumnName;
            ColumnNamesMode = CastedAction.ColumnNamesMode;
            ColumnNames = CastedAction.ColumnNames.Clone();
            ctlInsertPosition.Initialize(CastedAction.InsertPosition, CastedAction.FirstInput);
            PathNotFoundOption = CastedAction.PathNotFoundOption;
            // Runs after ColumnNames is loaded so the control shows those columns in the restored
            // mode.
            ctlColumnNames.SetNamesMode(ColumnNamesMode);
            SetAvailabilityOfControls();
        }

        public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
        {
            if (ColumnName != CastedAction.ColumnName)
            {
                // Each entry records the property name, the action's current value and the edited
                // value.
                propertyChanges.AddItem("ColumnName", CastedAction.ColumnName, ColumnName);
            }

            if (ColumnNamesMode != CastedAction.ColumnNamesMode)
            {
                propertyChanges.AddItem("ColumnNamesMode", CastedAction.ColumnNamesMode, ColumnNamesMode);
            }
            
            // Equality is judged by a comparer built for the currently selected mode, so the same
            // entries can count as changed or unchanged depending on the mode.
            if (!ColumnNames.SequenceEqual(CastedAction.ColumnNames, new ExtractJsonColumnComparer(ColumnNamesMode)))
            {
                propertyChanges.AddItem("ColumnNames", CastedAction.ColumnNames, ColumnNames);
            }
            
            ctlInsertPosition.GetPropertyChanges(propertyChanges);

            if (PathNotFoundOption != CastedAction.PathNotFoundOption)
            {
                propertyChanges.AddItem("PathNotFoundOption", CastedAction.PathNotFoundOption, PathNotFoundOption);
            }
        }

        public override void Apply()
        {
            CastedAction.ColumnName = ColumnName;
            CastedAction.ColumnNamesMode = ColumnNamesMode;
            CastedAction.ColumnNames = ColumnNames;
            ctlInsertPosition.Apply();
            CastedAction.PathNotFoundOption = PathNotFoundOption;
        }

        public override void Dispose()
        {
            // Cancels any JSON path lookup still running when the editor goes away.
            _cts?.Cancel();
        }

        public override ActionContainer Container
        {
            get => base.Container;
            set
            {
                base.Container = value;
                // ctlColumnNames receives the container each time it is replaced.
                ctlColumnNames.SetActionContainer(Container);
            }
        }

        private void rsColumnNamesMode_SelectionChanged(object sender, StringEventArgs e)
        {
            // isRefreshing comes from the base class. While it is set, mode changes made during
            // loading are not forwarded here.
            if (isRefreshing)
            {
                return;
            }
            ctlColumnNames.SetNamesMode(ColumnNamesMode);
            SetAvailabilityOfControls();
        }

        private void SetAvailabilityOfControls()
        {
        }

        private string ColumnName
        {
            get => cboColumnName.SelectedValue;
            // Fills the combo with the known columns for the value and selects the value.
            set => cboColumnName.LoadItemsFromStrings(GetKnownColumns(value), value, false);
        }

        private ExtractJsonColumnNamesMode ColumnNamesMode
        {
            get => (ExtractJsonColumnNamesMode)rsColumnNamesMode.SelectedIndex;
            set => rsColumnNamesMode.SelectedIndex = (int) value;
        }

        private ExtractJsonColumnCollection ColumnNames
        {
            get => ctlColumnNames.GetColumns();
            set => ctlColumnNames.SetColumns(value);
        }

        private JsonPathNotFoundOption PathNotFoundOption
        {
            get => (JsonPathNotFoundOption) rsPathNotFoundOption.SelectedIndex;
            set => rsPathNotFoundOption.SelectedIndex = (int) value;
        }

        /// <summary>
        /// Returns the path chosen in the picker, starting from the given value. Returns null when
        /// no paths are available or the picker is not confirmed.
        /// </summary>
        public string PickJsonPath(string value)
        {
            var jsonPaths = GetJsonPaths();
            if (!CollectionUtil.IsListNullOrEmpty(jsonPaths))
            {
                object jsonPath = value;
                // ShowPicker overwrites jsonPath through the ref argument only for use when it
                // returns true.
                if (SelectFromItemsWindow.ShowPicker(jsonPaths, ref jsonPath, null, "Select JSON Path", Window.GetWindow(this)))
                {
                    return jsonPath.ToString();
                }
            }
            return null;
        }

        private List<string> GetJsonPaths()
        {
            // Cancels any earlier lookup before the checks below. A call that returns early still
            // stops the previous one.
            _cts?.Cancel();

            // Without a source column or a calculated first input there is nothing to read paths
            // from, so null is returned.
            if (string.IsNullOrEmpty(ColumnName))
            {
                return null;
            }

            if (!Action.IsFirstInputCalculated)
            {
                return null;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _cts = new CancellationTokenSource();
                // A fresh token source is created for every lookup so that only this call is
                // cancelled by the next one.
                var jsonPaths = JsonExtractPropertiesDriver.GetJsonPaths(CastedAction.FirstInput.Dataset, ColumnName, _cts.Token);
                Mouse.OverrideCursor = null;
                return jsonPaths.ToList();
            }
            catch (OperationCanceledException)
            {
                // A cancelled lookup returns null without showing an error dialog.
                return null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                // Other failures are reported to the user, and null is returned so the picker is
                // not shown.
                MessageDialogs.ShowError(ex.Message, this);
                return null;
            }
        }
    }
}
