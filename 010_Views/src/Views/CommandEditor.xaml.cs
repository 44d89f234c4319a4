using System;  // For basic .NET types (strings, numbers, etc.)
using System.Windows;  // For Window, controls like buttons
using System.Windows.Controls;  // For UI controls like buttons and textboxes

namespace Views
{
    /// <summary>
    /// Wraps a ListControl in a scroll viewer and forwards its settings and callbacks to it.
    /// </summary>
    internal class SelectablePanelBase : UserControl  // Scrollable panel around a list control
    {
        private ListControl grid;  // Item list
        private AutoScrollViewer presenter;  // Scroll viewer around the list
        
        // Initializes the control with a grid for editing
        public SelectablePanelBase()
        {
            // The panel itself takes no tab stop, so keyboard focus goes straight to the inner
            // list.
            this.IsTabStop = false;  // Disables tab stop
            this.grid = new ListControl();  // Creates grid
            this.presenter = ControlFactory.CreateScrollViewer(this.grid, true, System.Windows.Controls.ScrollBarVisibility.Auto, System.Windows.Controls.ScrollBarVisibility.Auto);  // Wraps in scrollable viewer
            // Gives the list a link back to its scroll viewer, so the list and the viewer are tied
            // to each other.
            this.grid.ScrollOwner = this.presenter;  // Links scroller
            this.Content = this.presenter;  // Sets as content
            // Every size change asks for a non-forced column resize; resizeColumns(true) is
            // available for a forced one.
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(this.commandEditorResized);  // Updates on resize
            // FindResource throws if this style key cannot be resolved when the panel is built.
            this.Background = (System.Windows.Media.Brush)this.FindResource("eStyleHeaderBackgroundBrush");  // Applies style
        }
        
        // Resizes the grid columns
        public void resizeColumns(bool force)
        {
            // force is passed through unchanged; commandEditorResized always passes false.
            this.grid.resizeGridColumns(force);  // Passes to grid
        }
        
        // Clears the grid
        public void clearColumns()
        {
            this.grid.clearColumns();  // Passes to grid
        }
        
        // Gets selected index
        public int getSelectedIndex()
        {
            return this.grid.getSelectedIndex();  // Passes to grid
        }
        
        // Sets selected index
        public void setSelectedIndex(int index)
        {
            this.grid.setSelectedIndex(index);  // Passes to grid
        }
        
        // Gets or sets if editing locked
        public bool isEditingLocked
        {
            get { return this.grid.isEditingLocked(); }  // Gets lock
            set { this.grid.setEditingLocked(value); }  // Sets lock
        }
        
        // Gets caption function
        public Func<int, string> getCaptionFunction()
        {
            // Callbacks take a row index. Callers set them as Func or Action delegates, and the
            // list invokes them per row.
            return this.grid.getCaptionFunction();  // Passes to grid
        }
        
        // Sets caption function
        public void setCaptionFunction(Func<int, string> value)
        {
            this.grid.setCaptionFunction(value);  // Passes to grid
        }
        
        // Gets answer function
        public Func<int, string> getAnswerFunction()
        {
            return this.grid.getAnswerFunction();  // Passes to grid
        }
        
        // Sets answer function
        public void setAnswerFunction(Func<int, string> value)
        {
            this.grid.setAnswerFunction(value);  // Passes to grid
        }
        
        // Gets title function
        public Func<int, string> getTitleFunction()
        {
            return this.grid.getTitleFunction();  // Passes to grid
        }
        
        // Sets title function
        public void setTitleFunction(Func<int, string> value)
        {
            this.grid.setTitleFunction(value);  // Passes to grid
        }
        
        // Gets missing function
        public Func<int, bool> getMissingFunction()
        {
            return this.grid.getMissingFunction();  // Passes to grid
        }
        
        // Sets missing function
        public void setMissingFunction(Func<int, bool> value)
        {
            this.grid.setMissingFunction(value);  // Passes to grid
        }
        
        // Gets view restricted function
        public Action<int, bool> getViewRestrictedFunction()
        {
            return this.grid.getViewRestrictedFunction();  // Passes to grid
        }
        
        // Sets view restricted function
        public void setViewRestrictedFunction(Action<int, bool> value)
        {
            this.grid.setViewRestrictedFunction(value);  // Passes to grid
        }
        
        // Gets image function
        public Func<int, System.Windows.Media.ImageSource> getImageFunction()
        {
            return this.grid.getImageFunction();  // Passes to grid
        }
        
        // Sets image function
        public void setImageFunction(Func<int, System.Windows.Media.ImageSource> value)
        {
            this.grid.setImageFunction(value);  // Passes to grid
        }
        
        // Gets image clicked function
        public Action<int, bool> getImageClickedFunction()
        {
            return this.grid.getImageClickedFunction();  // Passes to grid
        }
        
        // Sets image clicked function
        public void setImageClickedFunction(Action<int, bool> value)
        {
            this.grid.setImageClickedFunction(value);  // Passes to grid
        }
        
        // Gets definitions availability
        public bool isDefinitionAvailable()
        {
            return this.grid.isDefinitionAvailable();  // Passes to grid
        }
        
        // Sets definitions availability
        public void setDefinitionAvailable(bool value)
        {
            this.grid.setDefinitionAvailable(value);  // Passes to grid
        }
        
        // Gets minimum schema columns width
        public double getMinimumSchemaColumnsWidth()
        {
            // Widths are in WPF device-independent units and are stored by the list, not by this
            // panel.
            return this.grid.getMinimumSchemaColumnsWidth();  // Passes to grid
        }
        
        // Sets minimum schema columns width
        public void setMinimumSchemaColumnsWidth(double value)
        {
            this.grid.setMinimumSchemaColumnsWidth(value);  // Passes to grid
        }
        
        // Gets default schema columns width
        public double getDefaultSchemaColumnsWidth()
        {
            return this.grid.getDefaultSchemaColumnsWidth();  // Passes to grid
        }
        
        // Sets default schema columns width
        public void setDefaultSchemaColumnsWidth(double value)
        {
            this.grid.setDefaultSchemaColumnsWidth(value);  // Passes to grid
        }
        
        // Adjusts grid on resize
        private void commandEditorResized(object sender, SizeChangedEventArgs e)
        {
            this.grid.resizeGridColumns(false);  // Fixes columns
        }
    }
}
