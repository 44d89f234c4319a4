/*
 * Lets the user pick one model object from a grid that can be narrowed by a group combo box and a
 * name filter. LoadObjects fills the combo from the given groups. It adds 'None' when some objects
 * have no group, and adds 'All' when the list ends up with more than one entry. It then filters
 * the objects and selects the given one. Every combo or search change reruns UpdateVisibleObjects.
 * That method hands the grid a filtered list and rebuilds the column headers, and ScaleControls
 * fits their widths. Grid selection and activation are passed on as the Changed and ItemActivated
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace App.Views {
    /// <summary>
    /// Panel request to select model objects from grid. Used for use case: list as Input
    /// </summary>
    internal sealed class ScriptParametersGroupObjectCtrl : UserControl {

        #region Class level fields

        // Panel
        private GroupComboBox groupsComboBox;
        private SearchCtrl search;
        private PropGridCtrl propGrid;

        /// <summary>
        /// Group column header. It is added to the grid's headers only while expanded, and
        /// ScaleControls gives it width 0 otherwise.
        /// </summary>
        private ColumnHeader headerLeft;
        private ColumnHeader headerRight;
        /// <summary>
        /// Set by UpdateVisibleText and read by ScaleControls; true while the group column is
        /// shown.
        /// </summary>
        private Boolean expanded;

        public event EventHandler Changed;
        public event ObjectEventHandler<int> ItemActivated;

        /// <summary>
        /// Full list from LoadObjects. The grid receives either this list itself, when no filter
        /// applies, or a filtered copy.
        /// </summary>
        private List<ModelObject> valuesArray = new List<ModelObject>();

        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        public ScriptParametersGroupObjectCtrl() {

            // Panel to fill control
            BuildLayout();

            // Header widths depend on the grid's actual width, so they are recomputed on load and
            // on every resize.
            SizeChanged += ( e, s ) => ScaleControls();
            Loaded += ( e, s ) => ScaleControls();
        }

        /// <summary>
        /// Builds a 4-column, 2-row grid. Row 0 holds the labels, the combo and the search box, and
        /// the last star column gives the search box the remaining width. The scroll-wrapped
        /// property grid spans all four columns of row 1. The constructor calls this before any
        /// other method uses these controls.
        /// </summary>
        public void BuildLayout() {

            Grid panel = new Grid();

            WpfUtil.AddGridColumns( panel, new GridLength( 0, GridUnitType.Auto ),
                new GridLength( 0, GridUnitType.Auto ), new GridLength( 0, GridUnitType.Auto ),
                new GridLength( 1, GridUnitType.Star ) );
            WpfUtil.AddGridRows( panel, new GridLength( 0, GridUnitType.Auto ), new GridLength( 1, GridUnitType.Star ) );

            Content = panel;

            WpfUtil.AddToGrid( ScrollHostFactory.TextBoxStyled( "Groups",
                    new Thickness( 5 ), HorizontalAlignment.Stretch, VerticalAlignment.Center ), panel, 0, 0, 1,
                1 );

            groupsComboBox = ScrollHostFactory.ComboBoxStyled( null, 150, new Thickness( 5 ),
                HorizontalAlignment.Stretch, VerticalAlignment.Center, null );
            WpfUtil.AddToGrid( groupsComboBox, panel, 1, 0, 1, 1 );

            WpfUtil.AddToGrid( ScrollHostFactory.TextBoxStyled( "Filter", new Thickness( 5 ),
                HorizontalAlignment.Stretch, VerticalAlignment.Center ), panel, 2, 0, 1, 1 );

            search = new SearchCtrl() {
                Height = 24, Margin = new Thickness( 5 ),
                VerticalAlignment = VerticalAlignment.Center
            };

            search.TextChanged += SearchTextChanged;
            WpfUtil.AddToGrid( search, panel, 3, 0, 1, 1 );

            // Property Grid control
            propGrid = new PropGridCtrl();

            propGrid.SetOptions( ListOptions.None );
            propGrid.SetShowIcons( true );
            propGrid.DisplayColumn = 1;
            propGrid.SetSelectionChangedAction( OnGridSelectionChanged );
            propGrid.SetItemActivatedAction( OnGridItemActivated );
            propGrid.SetImageProvider( GetRowImages );
            // For a row inside 0..Count-1, returns the object's TypeName with its first letter
            // uppercased. Otherwise, or when the array isn't a non-empty List<ModelObject>, it
            // returns an empty string.
            propGrid.SetTextProvider( ( row, column ) => {
                List<ModelObject> objects = propGrid.GetObjectArray() as List<ModelObject>;
                if (!CollectionUtil.IsListNullOrEmpty( objects ) && NumberUtil.IsBetween( row, 0, objects.Count - 1, true, true )) {
                    return StringUtil.UppercaseFirst( objects[row].TypeName );
                }

                return String.Empty;
            } );
            propGrid.SetItemType( typeof( ModelObject ) );

            // Column headers
            headerLeft = new ColumnHeader( "Groups", StringResources.Get( 1620420528 ) );
            headerRight = new ColumnHeader( StringResources.Get( 1620420428 ), StringResources.Get( 1620348514 ) );

            WpfUtil.AddToGrid( ScrollHostFactory.WrapInScrollHost( propGrid, StringResources.Get( 1620361212 ),
                StringResources.Get( 1620361172 ), null, new Thickness( 5 ), null, null ), panel, 0, 1, 4, 1 );
        }

        /// <summary>
        /// Initialize the panel with a new set of available values and tell the user to select some.
        /// </summary>
        /// <param name="availableObjects"></param>
        /// <param name="groups"></param>
        /// <param name="selected"></param>
        /// <param name="groupName"></param>
        public void LoadObjects( List<ModelObject> availableObjects, IEnumerable<Group> groups, ModelObject selected, String groupName ) {

            // Group
            groupsComboBox.SelectionChanged -= ComboBoxSelectionChanged;

            // Clean up if coming from panel request
            ResetFilter();

            // availableObjects must not be null, because Any runs on it below. It is stored as
            // given, not copied.
            valuesArray = availableObjects;

            // Groups
            List<String> groupList = new List<String>();

            foreach (Group group in groups) {
                groupList.Add( group.Name );
            }

            // Insert 'None'
            if (valuesArray.Any( o => String.IsNullOrEmpty( o.GroupName ) )) {
                // Example: groups A and B, with some ungrouped objects, give [All, None, A, B]. A
                // single group with every object grouped gives [A] with no 'All'. No groups with
                // all objects ungrouped gives [None].
                groupList.Insert( 0, "None" );
            }

            // Insert 'All'
            if (groupList.Count > 1) {
                groupList.Insert( 0, "All" );
            }

            groupsComboBox.ItemsSource = groupList;

            // Select value
            if (String.IsNullOrEmpty( groupName )) {
                groupsComboBox.SelectedIndex = 0;
            } else {
                // A name missing from the list gives IndexOf -1, which leaves the combo with no
                // selection. UpdateVisibleObjects then applies no group filter, because -1 is not
                // above 0.
                groupsComboBox.SelectedIndex = groupList.IndexOf( groupName );
            }

            // Reattached only after ItemsSource and SelectedIndex are set, so those assignments
            // don't rerun filtering. The filtering then runs once, explicitly, below.
            groupsComboBox.SelectionChanged += ComboBoxSelectionChanged;

            // Filter by supplied group name
            UpdateVisibleObjects();

            // Focus first item
            propGrid.SetSelectedObject( selected );
            // Scrolls to whichever item the grid reports as focused after the selection above.
            propGrid.ScrollToItem( propGrid.GetFocusedItem(), false );
        }

        /// <summary>
        /// Clear selection and shown objects.
        /// </summary>
        public void ResetFilter() {
            // Touches only the grid; the combo choice and the search text stay as they are.
            propGrid.ClearSelection( true );
            propGrid.SetObjectArray( null );
        }

        /// <summary>
        /// Fit the column headers to the width of the grid.
        /// </summary>
        private void ScaleControls() {

            // Does nothing until UpdateVisibleText has added headers.
            if (!CollectionUtil.IsListNullOrEmpty( propGrid.GetColumnHeaders() )) {
                // Reserves the scroll bar only when there are more objects than visible rows.
                // Example: a 400-wide grid with 50 objects, 20 visible rows and a 17-wide scroll
                // bar, collapsed: left is 0 and right is 400 - 17 - 0 - 1 = 382.
                double scrollBarWidth = propGrid.GetObjectArray() != null && propGrid.GetObjectArray().Count > propGrid.GetVisibleRowCount() ? propGrid.GetScrollBarWidth() : 0;
                headerLeft.Width = expanded ? propGrid.ConsistencyWidth( 0, 200 ) : 0;
                headerRight.Width = propGrid.ActualWidth - scrollBarWidth - headerLeft.Width - 1;

                propGrid.ResizeColumns();
            }
        }

        private void ComboBoxSelectionChanged( object sender, SelectionChangedEventArgs e ) {
            UpdateVisibleObjects();
            propGrid.Invalidate();
        }

        private void SearchTextChanged( object sender, TextChangedEventArgs e ) {
            UpdateVisibleObjects();
            propGrid.Invalidate();
        }

        private void OnGridSelectionChanged() {
            OnChanged();
        }

        private void OnGridItemActivated( int row ) {
            OnItemActivated( row );
        }

        /// <summary>
        /// Icon for the model object in a row
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private ImageSource[] GetRowImages( int row ) {
            List<ModelObject> objects = propGrid.GetObjectArray() as List<ModelObject>;
            if (!CollectionUtil.IsListNullOrEmpty( objects ) && NumberUtil.IsBetween( row, 0, objects.Count - 1, true, true )) {
                return new ImageSource[] { ImageResources.GetImage( objects[row].GetType().Name ) };
            }

            return null;
        }

        /// <summary>
        /// Show/hide selected items in grid
        /// </summary>
        private void UpdateVisibleObjects() {

            // Search terms
            String filter = search.Text;
            String group = groupsComboBox.SelectedItem != null ? groupsComboBox.SelectedItem.ToString() : String.Empty;

            // Filter valid items
            List<ModelObject> valid = valuesArray;
            // Index 0 is "All" or the only entry, so it applies no group filter; any higher index
            // keeps only objects whose GroupName equals the selected text ('None' keeps those
            // without a group).
            if (groupsComboBox.SelectedIndex > 0) {
                valid = valuesArray.Where( e => e.GroupName == group || (group == "None" && String.IsNullOrEmpty( e.GroupName )) ).ToList();
            }

            // Whitespace-only text applies no name filter. Otherwise a case-insensitive substring
            // match on Name runs on the group-filtered result.
            if (!String.IsNullOrWhiteSpace( filter )) {
                valid = valid.Where( e => StringUtil.StringContainsCaseInsensitive( e.Name, filter ) ).ToList();
            }

            // A new array means the headers may need to change, so UpdateVisibleText follows.
            propGrid.SetObjectArray( valid );

            UpdateVisibleText();
        }

        /// <summary>
        /// Update visibility of the column headers
        /// </summary>
        private void UpdateVisibleText() {

            // Search text typed before LoadObjects reaches this point with no ItemsSource, so the
            // headers are left untouched.
            if (groupsComboBox.ItemsSource == null) {
                return;
            }

            // Group column is shown only when 'All' is selected
            propGrid.GetColumnHeaders().Clear();
            // More than one entry means index 0 is 'All'. So the group column is shown for index 0
            // and also for index -1, and hidden when the combo holds a single entry.
            if (groupsComboBox.SelectedIndex > 0 || groupsComboBox.Items.Count == 1) {
                expanded = false;
            } else {
                expanded = true;
                propGrid.GetColumnHeaders().Add( headerLeft );
            }

            propGrid.GetColumnHeaders().Add( headerRight );

            // Resizes the headers with the new expanded value.
            ScaleControls();
        }

        /// <summary>
        /// Get selected object.
        /// </summary>
        /// <returns></returns>
        public ModelObject GetSelectedObject() {
            // The as cast yields null when nothing is selected or the selection is not a
            // ModelObject.
            return propGrid.GetSelectedObject() as ModelObject;
        }

        /// <summary>
        /// Set selected object
        /// </summary>
        /// <param name="value"></param>
        public void SetSelectedObject( ModelObject value ) {
            propGrid.SetSelectedObject( value );
        }

        /// <summary>
        /// Reads and writes the right header's Name. That header is created in BuildLayout, which
        /// the constructor runs.
        /// </summary>
        public String ColumnTitle {
            get { return headerRight.Name; }
            set { headerRight.Name = value; }
        }

        private void OnChanged() {
            Changed?.Invoke( this, EventArgs.Empty );
        }

        private void OnItemActivated( ObjectEventArgs<int> e ) {
            ItemActivated?.Invoke( this, e );
        }

        /// <summary>
        /// Wraps the grid row index in ObjectEventArgs for ItemActivated subscribers.
        /// </summary>
        private void OnItemActivated( int row ) {
            OnItemActivated( new ObjectEventArgs<int>( row ) );
        }
    }
}
