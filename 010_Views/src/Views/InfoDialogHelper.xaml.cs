/*
 * Shows a modal dialog whose viewer holds either an RTF document read from the executing
 * assembly's manifest resources or a plain text, and passes clicks on its links to
 * ProcessLauncher.OpenTarget. Show stores the resource name before ShowDialog, and OnLoaded later
 * reads it to build the document and hook its links. ShowInformation sets no name and puts its own
 * document in the viewer instead.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
namespace Views
{
    /// <summary>
    /// A dialog that shows an RTF document embedded in the assembly.
    /// </summary>
    internal sealed partial class InfoDialogHelper : DialogWindowBase
    {
        /// <summary>
        /// An empty name means nothing is read on load, so a document already placed in the viewer
        /// is kept.
        /// </summary>
        private string resourceName = string.Empty;
        public InfoDialogHelper()
        {
            this.InitializeComponent();
        }
        public string GetResourceName()
        {
            return resourceName;
        }
        public void SetResourceName(string name)
        {
            resourceName = name;
        }
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);

            // Manual sizing lets the window keep a size the user changes with the grip rather than
            // fitting the content.
            SizeToContent = System.Windows.SizeToContent.Manual;
            ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        }
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadContent();
        }
        private void LoadContent()
        {
            if (string.IsNullOrEmpty(this.GetResourceName()))
            {
                return;
            }
            // A new FlowDocument starts empty, so its start and end span the whole document and
            // the load fills all of it.
            var document = new System.Windows.Documents.FlowDocument();
            System.Windows.Documents.TextRange range = new System.Windows.Documents.TextRange(document.ContentStart, document.ContentEnd);
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetResourceName()))
            {
                range.Load(stream, System.Windows.DataFormats.Rtf);
            }

            ContentViewer.Document = document;
            // Hyperlinks only exist once the RTF has been parsed, so they are hooked after the
            // load.
            HookHyperlinks(document);
        }
        private void HookHyperlinks(System.Windows.Documents.FlowDocument document)
        {
            foreach (var link in GetLogicalDescendants(document).OfType<System.Windows.Documents.Hyperlink>())
            {
                link.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(OnHyperlinkRequestNavigate);
            }
        }
        /// <summary>
        /// Walks the logical tree depth-first, yielding each child before its own descendants, and
        /// skips children such as plain strings that are not DependencyObjects.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<System.Windows.DependencyObject> GetLogicalDescendants(System.Windows.DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<System.Windows.DependencyObject>())
            {
                yield return child;
                foreach (var descendant in GetLogicalDescendants(child))
                {
                    yield return descendant;
                }
            }
        }
        private void OnHyperlinkRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            ProcessLauncher.OpenTarget(e.Uri.AbsoluteUri, this);
            // Marking the event handled stops the hyperlink from navigating by itself after the
            // launcher has opened the address.
            e.Handled = true;
        }
        /// <summary>
        /// Shows a text under a title, in place of a resource document.
        /// </summary>
        public static void ShowInformation(string title, string text, System.Windows.Window owner)
        {
            var r = new InfoDialogHelper();
            r.Title = title;
            r.Owner = owner;
            // No resource name is set here, so LoadContent returns at once and this one-paragraph
            // document stays.
            r.ContentViewer.Document = new FlowDocument(new System.Windows.Documents.Paragraph(new Run(text)));
            r.ShowDialog();
        }
        /// <summary>
        /// Opens the document at an address (the terms and conditions the purchase links to) where the system opens
        /// addresses, as the links of this dialog do; the title names it for the caller.
        /// </summary>
        public static void OpenDialog(string url, string title, System.Windows.Window owner)
        {
            // No dialog is created; the address goes straight to the launcher.
            ProcessLauncher.OpenTarget(url, owner);
        }
        public static void Show(string resourceName, string title, System.Windows.Window owner)
        {
            var r = new InfoDialogHelper();
            r.SetResourceName(resourceName);
            r.Title = title;
            r.Owner = owner;
            r.ShowDialog();
        }
    }
}
