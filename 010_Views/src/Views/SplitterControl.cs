/*
 * A grid splitter that resizes columns, shows or hides two separator rectangles, and sets the
 * background of a grid it finds by name in its template. The constructor loads the markup first so
 * the template exists before the two visibility setters search it, and both separators start
 * hidden.
 */
namespace Views {
    using System;
    using Morph.Wpf.Common.Utils;
    
    
    /// <summary>
    /// SplitterControl
    /// </summary>
    internal sealed class SplitterControl : System.Windows.Controls.GridSplitter, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Set once the markup has been loaded, so later InitializeComponent calls return early.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// SplitterControl Constructor
        /// </summary>
        public SplitterControl()  {
            this.InitializeComponent();
            this.ResizeDirection = System.Windows.Controls.GridResizeDirection.Columns;
            this.SetFirstGripVisible(false);
            this.SetSecondGripVisible(false);
        }
        
        /// <summary>
        /// Show/Hide the right separator.
        /// </summary>
        public void SetFirstGripVisible(bool visible) {
            // Applies the template now so FindName can reach its parts even before the control is
            // shown.
            base.ApplyTemplate();
            System.Windows.Shapes.Rectangle element = this.Template.FindName("RightSep", this) as System.Windows.Shapes.Rectangle;
            // A template without this element leaves the control unchanged.
            if ((element != null)) {
                WpfUtil.SetVisibility(visible, element);
            }
        }
        
        /// <summary>
        /// Show/Hide the left separator.
        /// </summary>
        public void SetSecondGripVisible(bool visible) {
            base.ApplyTemplate();
            System.Windows.Shapes.Rectangle element = this.Template.FindName("LeftSep", this) as System.Windows.Shapes.Rectangle;
            if ((element != null)) {
                WpfUtil.SetVisibility(visible, element);
            }
        }
        
        /// <summary>
        /// Set the background color of the splitter.
        /// </summary>
        public void SetGripBrush(System.Windows.Media.Brush value) {
            // Does not apply the template itself; it relies on the template already being applied,
            // as the constructor's visibility calls do.
            System.Windows.Controls.Grid root = this.Template.FindName("PART_SplitterVisual", this) as System.Windows.Controls.Grid;
            if ((root != null)) {
                root.Background = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/UI/Controls/GridSplitter2.xaml", System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.12.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // No connection id is handled, so every call only marks the content as loaded.
            this._contentLoaded = true;
        }
    }
}
