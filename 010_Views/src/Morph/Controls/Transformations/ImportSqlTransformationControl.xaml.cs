/*
 * Edits an import-SQL action, whose query comes either from a visual query editor or from a file
 * read through a database data connector, a file name and a text encoding. ShowPropertiesOverride
 * copies the action's values into the panel, GetPropertyChangesOverride reports how the panel
 * differs from the action, and Apply writes the panel back. The two radio buttons decide the mode,
 * and SetAvalabilityOfControls shows or enables only the inputs for the chosen mode. Changing the
 * file name can re-detect the encoding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Util;
using Views;

namespace Morph.Controls.Transformations
{
    internal partial class ImportSqlActionControl : ActionEditorBase
    {
        /// <summary>
        /// Working copy of the query, set only in ShowPropertiesOverride and EditQuery, so
        /// ShowPropertiesOverride must run before the other members that use it.
        /// </summary>
        Query _query;
        /// <summary>
        /// Last resolved file path, so encoding detection runs only when the resolved path changes,
        /// ignoring case. It starts empty, so the first path that differs from empty triggers
        /// detection.
        /// </summary>
        string _prevFullPath = String.Empty;

        
        public ImportSqlActionControl() 
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Uses an explicit cast, so the panel expects its Action to be an ImportSqlAction.
        /// </summary>
        public ImportSqlAction CastedTransformation
        {
            get
            {
                return (ImportSqlAction)Action;
            }
        }

        public override void ShowPropertiesOverride()
        {
            rbVisualEditor.Checked -= rbQueryLocationType_Checked;
            rbFile.Checked -= rbQueryLocationType_Checked;

            QueryLocationType = CastedTransformation.QueryLocationType;

            rbVisualEditor.Checked += rbQueryLocationType_Checked;
            rbFile.Checked += rbQueryLocationType_Checked;

            // Clones keep panel edits from touching the action until Apply runs.
            _query = CastedTransformation.Query.Clone();
            FileName = CastedTransformation.FileName.Clone();
            FileEncoding = CastedTransformation.FileEncoding.Clone();

            DataConnectorDefinition cloneDataConnectorDefinition = CastedTransformation.FileDataConnectorDefinition.Clone();

            // An empty file-mode connector is filled with the one database connector there is (the
            // action's connector type, DbDataConnectorBase), before the selector shows it.
            ConnectorSelection.AutoSelectConnector<DbDataConnectorBase>(cloneDataConnectorDefinition, false);
            ctlDataConnector.Initialize(ResourceStrings.Lookup(1419644558), GetProject(), cloneDataConnectorDefinition);

            SetAvalabilityOfControls();
        }

        public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
        {
            // A mode change is always reported, but after it only the fields of the active mode
            // are compared, so edits left in the other mode are neither reported nor applied.
            if (QueryLocationType != CastedTransformation.QueryLocationType)
            {
                propertyChanges.Add(ResourceStrings.Lookup(1419698889), CastedTransformation.QueryLocationType, QueryLocationType);
            }

            if (QueryLocationType == QueryLocationType.VisualEditor)
            {
                if (!_query.Equals(CastedTransformation.Query))
                {
                    propertyChanges.Add(ResourceStrings.Lookup(1419644884), CastedTransformation.Query, _query);
                }
            }

            else
            {
                // The connector is read live from the selector, which was given a clone, so Equals
                // compares the edited copy with the action's own.
                if (!FileDataConnectorDefinition.Equals(CastedTransformation.FileDataConnectorDefinition))
                {
                    propertyChanges.Add(ResourceStrings.Lookup(1419698913), CastedTransformation.FileDataConnectorDefinition, FileDataConnectorDefinition);
                }

                if (!FileName.Equals(CastedTransformation.FileName))
                {
                    propertyChanges.Add(ResourceStrings.Lookup(1419656565), CastedTransformation.FileName, FileName);
                }

                if (!FileEncoding.Equals(CastedTransformation.FileEncoding))
                {
                    propertyChanges.Add(ResourceStrings.Lookup(1419698823), CastedTransformation.FileEncoding, FileEncoding);
                }
            }
        }

        /// <summary>
        /// Apply assigns the panel's own file settings, so this panel and the transformation share
        /// them after the call; the edited _query is assigned as a copy.
        /// </summary>
        public override void Apply()
        {
            CastedTransformation.QueryLocationType = QueryLocationType;

            if (QueryLocationType == QueryLocationType.VisualEditor)
            {
                CastedTransformation.Query = _query.Clone();
            }

            else
            {
                CastedTransformation.FileDataConnectorDefinition = FileDataConnectorDefinition;
                CastedTransformation.FileName = FileName;
                CastedTransformation.FileEncoding = FileEncoding;
            }
        }

        /// <summary>
        /// Only file mode has anything to check, so the visual-editor mode always passes. The
        /// checks stop at the first failure, so the file name is not validated while the connector
        /// is invalid.
        /// </summary>
        public override bool Validate()
        {
            if (QueryLocationType == QueryLocationType.File)
            {
                if (!ctlDataConnector.ValidateRequired(null))
                {
                    return false;
                }

                if (!ctlFileName.Validate(null, null))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool ValidateRelativePath()
        {
            // In visual-editor mode this returns true without consulting the file name control.
            return QueryLocationType != QueryLocationType.File || ctlFileName.ValidateRelativePath();
        }

        public override void SetInitialFocus()
        {
            if (QueryLocationType == QueryLocationType.VisualEditor)
            {
                btnQuery.Focus();
            }
            
            else
            {
                ctlDataConnector.Focus();
            }
        }

        bool TryGetEncoding()
        {
            TextEncodingType textEncodingType;

            bool rc = DataDriversUtil.TryGetEncoding(FileName, GetProject(), GetModule().Parameters, out textEncodingType);

            if (rc)
            {
                ctlFileEncoding.EncodingType = textEncodingType;
            }

            return rc;
        }

        void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            EditQuery();
        }

        void rbQueryLocationType_Checked(object sender, RoutedEventArgs e)
        {
            SetAvalabilityOfControls();
        }

        /// <summary>
        /// File inputs are visible only in File mode, and the query button works only in
        /// VisualEditor mode. Container may be null, in which case no resize is requested.
        /// </summary>
        void SetAvalabilityOfControls()
        {
            WpfUtil.SetVisibility(QueryLocationType == QueryLocationType.File,
                 new UIElement[] 
                 { 
                     tbDataConnector,
                     ctlDataConnector,
                     tbFileName,
                     ctlFileName,
                     tbFileEncoding,
                     ctlFileEncoding
                 });

            btnQuery.IsEnabled = QueryLocationType == QueryLocationType.VisualEditor;

            Container?.Resize();
        }

        /// <summary>
        /// The dialog receives _query by ref and may replace or alter it, so a clone is kept first.
        /// On false the backup is restored; on true listeners are told the properties changed.
        /// </summary>
        void EditQuery()
        {
            Query oldQuery = _query.Clone();

            if (Morph.Queries.QueryWindow.ShowQueryDialog(ref _query, null, null, null))
            {
                RaisePropertyChanged(EventArgs.Empty);
            }

            else
            {
                _query = oldQuery;
            }
        }

        void ctlDataConnector_GetSharedDataConnectorsError(object sender, global::ExceptionEventArgs e)
        {
            // The resource text is followed directly by the exception message, then the layout is
            // refreshed because the message can change the panel's size.
            lblConnectorMessage.Text = ResourceStrings.Lookup(1419661881) + e.GetException().Message;
            SetAvalabilityOfControls();
        }

        void ctlDataConnector_LayoutChanged(object sender, EventArgs e)
        {
            Container?.Resize();
        }

        void ctlFileName_ValueOrTypeChanged(object sender, EventArgs e)
        {
            // For example, if the resolved path changes from an empty string to a real path, the
            // paths differ, so the encoding is looked up; retyping the same path in other letter
            // case does not look it up again.
            string path = MorphUtil.SafeGetTypifiedPathValue(FileName, GetProject(), GetModule().Parameters, true);

            if (!StringUtil.AreStringsEqualCaseInsensitive(_prevFullPath, path))
            {
                TryGetEncoding();
            }

            _prevFullPath = path;
        }

        /// <summary>
        /// There are just two modes: if the visual-editor button is checked the mode is
        /// VisualEditor, otherwise File. IsChecked is a nullable bool, and .Value is read directly.
        /// </summary>
        QueryLocationType QueryLocationType
        {
            get
            {
                return rbVisualEditor.IsChecked.Value ? QueryLocationType.VisualEditor : QueryLocationType.File;
            }

            set
            {
                // Any value other than VisualEditor selects the file button.
                if (value == QueryLocationType.VisualEditor)
                {
                    rbVisualEditor.IsChecked = true;
                }

                else
                {
                    rbFile.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Reads and writes go straight to the file name control, so this always reflects what the
        /// user has entered.
        /// </summary>
        TypifiedPath FileName
        {
            get
            {
                return ctlFileName.TypifiedPath;
            }

            set
            {
                ctlFileName.TypifiedPath = value;
            }
        }

        /// <summary>
        /// Reads and writes go straight to the encoding control, which TryGetEncoding also updates.
        /// </summary>
        TextEncoding FileEncoding
        {
            get
            {
                return ctlFileEncoding.TextEncoding;
            }

            set
            {
                ctlFileEncoding.TextEncoding = value;
            }
        }

        public DataConnectorDefinition FileDataConnectorDefinition
        {
            get
            {
                return ctlDataConnector.DataConnectorDefinition;
            }
        }
    }
}
