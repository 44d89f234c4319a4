/*
 * Edits the remote folder path and the file columns of a SharePoint list-files command. The
 * constructor loads the markup, hides the path editor's list option and adds an input picker
 * backed by a file browser. ShowProperties fills the editors from the command. GetPropertyChanges
 * records each difference for undo, and Apply writes the editor values to the command.
 * OnContentReady sets the path editor's date mode from whether a browser is available.
 */
#pragma warning disable 1591

namespace Views
{
    /// <summary>
    /// SharePointListFilesView
    /// </summary>
    internal sealed partial class SharePointListFilesView : global::PropertyEditorBase2, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// A ParameterEditor2 named PathEditor.
        /// </summary>
        internal global::Views.ParameterEditor2 PathEditor;
        
        /// <summary>
        /// An EnumSelectorEditor named SelectFileColumns.
        /// </summary>
        internal global::Views.EnumSelectorEditor SelectFileColumns;
        
        /// <summary>
        /// Set once the markup has loaded, so InitializeComponent loads it at most once.
        /// </summary>
        private bool _contentLoaded;
        
        public SharePointListFilesView(global::Morph.CSContracts.Commands.SharePointCommandListFiles action) : 
                base(action)
        {
            // Must run first, because PathEditor is only assigned when the markup connects it
            // (Connect id 1).
            this.InitializeComponent();
            this.PathEditor.HideListOption();
            // The picker returns whatever ShowFileBrowser yields for the path it is given.
            this.PathEditor.ShowInputPicker(global::Morph.Global.GetImageSource("Icons/SharePoint/sharePoint.svg"), "UncategorizedModule", (string path) =>
            {
                return this.ShowFileBrowser(path, false, false);
            });
        }
        
        /// <summary>
        /// Gets the command.
        /// </summary>
        public new global::Morph.CSContracts.Commands.SharePointCommandListFiles GetCommand()
        {
            // Hides the base GetCommand with the concrete command type that every member here
            // uses.
            return ((global::Morph.CSContracts.Commands.SharePointCommandListFiles)(base.GetCommand()));
        }
        
        /// <summary>
        /// Shows the command's values; the path is a clone, so edits stay off the command until
        /// Apply.
        /// </summary>
        public override void ShowProperties()
        {
            this.SetRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
            // Columns are passed to the setter as they are. The getter later builds a new
            // collection from the checked items.
            this.Columns = this.GetCommand().Columns;
        }
        
        public override void GetPropertyChanges(global::NamedItemCollection p)
        {
            // The path is compared with Equals. Only changed values are recorded, each with its
            // old and new value for undo.
            if ((this.RemoteFolderPath.Equals(this.GetCommand().RemoteFolderPath) == false))
            {
                p.AddItem(this.GetCommand(), "RemoteFolderPath", this.GetCommand().RemoteFolderPath, this.RemoteFolderPath);
            }
            // Columns are compared in order, so the same columns in a different order count as a
            // change.
            if ((global::System.Linq.Enumerable.SequenceEqual<global::Morph.CSContracts.FileColumn>(this.GetCommand().Columns, this.Columns) == false))
            {
                p.AddItem(this.GetCommand(), "Columns", this.GetCommand().Columns, this.Columns);
            }
        }
        
        /// <summary>
        /// Apply the changes to the Action.
        /// </summary>
        public override void Apply()
        {
            // Assigns the editor's current TypifiedText, then a collection newly loaded from the
            // checked columns.
            this.GetCommand().RemoteFolderPath = this.RemoteFolderPath;
            this.GetCommand().Columns = this.Columns;
        }
        
        /// <summary>
        /// Initialize the UI.
        /// </summary>
        public override void OnContentReady()
        {
            // The date mode depends on whether a browser is available when the content is ready.
            this.PathEditor.SetInputDateMode(this.HasBrowser());
        }
        
        /// <summary>
        /// Read live from the editor, so comparisons and Apply always use the current input.
        /// </summary>
        private global::Morph.CSContracts.TypifiedText RemoteFolderPath
        {
            get
            {
                return this.PathEditor.TypifiedText;
            }
        }
        
        /// <summary>
        /// The checked columns; setting lists every column and checks the given ones.
        /// </summary>
        private global::Morph.CSContracts.Actions.FileColumnCollection Columns
        {
            get
            {
                // Builds the collection from the editor's currently checked values on each read.
                return this.SelectFileColumns.LoadEnumCollection<global::Morph.CSContracts.FileColumn, global::Morph.CSContracts.Actions.FileColumnCollection>();
            }
            set
            {
                this.SelectFileColumns.AddUnselectedEnumValues<global::Morph.CSContracts.FileColumn, global::Morph.CSContracts.Actions.FileColumnCollection>(value, null);
            }
        }
        
        private void SetRemoteFolderPath(global::Morph.CSContracts.TypifiedText value)
        {
            // Passes the first input together with the path value to the path editor.
            this.PathEditor.SetValueWithColumns(value, this.GetFirstInput());
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            global::System.Uri resourceLocater = new global::System.Uri("/Workflow.Actions.Server;component/actions/dje_zJU74TLDP7B2RJUCP6Z2WVE5XJAAPDMYGSX_ejd.xaml", global::System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Binds a handler method, looked up by name on this instance, to the requested delegate
        /// type.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal global::System.Delegate ResolveHandler(global::System.Type delegateType, string handler)
        {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Stores each connected markup element in its field: ids 1 and 2 each assign one field
            // and return.
            switch (connectionId)
            {
            case 1:
            this.PathEditor = ((global::Views.ParameterEditor2)(target));
            return;
            case 2:
            this.SelectFileColumns = ((global::Views.EnumSelectorEditor)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
#pragma warning restore 1591
