/*
 * Lets the user edit a list of strings in a modal window. Edit hands the list to the dialog. On
 * load, the list is passed to CollectionEditor and an empty-list message is shown or hidden. OK
 * sets a true result only when the editor agrees it can commit.
 */
namespace App.Controls {
    /// <summary>
    /// Interaction logic for StringCollectionDialog.xaml
    /// </summary>
    internal sealed partial class StringCollectionDialog : BaseWindow {

        /// <summary>
        /// Starts as an empty collection, so the dialog works even when SetCollection is never
        /// called. Edit replaces it with the caller's list.
        /// </summary>
        private Morph.CSContracts.StringCollection collection = new Morph.CSContracts.StringCollection();

        public StringCollectionDialog(){
        InitializeComponent();
        }

        public Morph.CSContracts.StringCollection GetCollection(){
            return collection;
        }

        public void SetCollection(Morph.CSContracts.StringCollection items){
            collection = items;
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args)
        {
            // The empty message is updated after the editor has been given the list.
            LoadCollection();
            UpdateEmptyMessage();
            this.Activate();
        }

        private void OnListChanged(object sender, System.EventArgs args)
        {
            UpdateEmptyMessage();
        }

        private void UpdateEmptyMessage()
        {
            // Checks this dialog's collection field. A null or empty list shows EmptyMessage.
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(this.GetCollection()), EmptyMessage);
        }

        /// <summary>
        /// Any exception from the editor is shown in a message dialog instead of propagating out of
        /// the Loaded handler.
        /// </summary>
        private void LoadCollection()
        {
            try
            {
                CollectionEditor.SetItems(this.GetCollection());
            }
            catch (System.Exception e)
            {
                MessageDialogs.ShowException(e, null);
            }
        }

        public void Accept()
        {
            // The dialog closes with a true result only when CanCommit approves. Otherwise it
            // stays open.
            if (CollectionEditor.CanCommit(ResourceStrings.GetString(-1182760279), ResourceStrings.GetString(-1182760270), null))
            {
                this.DialogResult = true;
            }
        }

        private void OnOkClick(object sender, System.Windows.RoutedEventArgs args)
        {
            Accept();
        }

        public static bool Edit(Morph.CSContracts.StringCollection items, System.Windows.Window owner)
        {
            StringCollectionDialog dialog = new StringCollectionDialog();
            dialog.SetCollection(items);
            dialog.Owner = owner;

            // A dialog closed without accepting gives null, which GetValueOrDefault turns into
            // false.
            return dialog.ShowDialog().GetValueOrDefault();
        }
    }
}
