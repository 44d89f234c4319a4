/*
 * Edits an HTTP file download response. LoadState copies the action's fields into the controls,
 * CollectChanges lists each field whose control value differs from the action, and SaveState
 * writes every control value back to the action. Each field has a private get/set pair that reads
 * or writes one control, and these pairs are the only path between the action and the controls.
 * The server path editor gets an asynchronous picker that opens a server connection before it
 * shows a file browser. Two checkboxes decide, through UpdateVisibility, which optional editors
 * are visible.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Morph;
using Morph.CSContracts.Util;
using Morph.CSContracts.Actions.HttpResponse;
using Morph.Wpf.Common.Utils;
using Morph.FSContracts;
using Morph.CSContracts;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;
#pragma warning disable CS1591

namespace Views {
    using System.Windows.Controls;
    
    
    internal sealed partial class HttpResponseFileDownloadEditor : HttpResponseEditorBase {
        
        public HttpResponseFileDownloadEditor(HttpResponseFileDownload response) : 
                base(response) {
            InitializeComponent();
            this.ServerFilePathEditor.HideListOption();
            // The picker runs on each click. It shows a wait cursor, opens or reuses a connection
            // to the selected space, then shows a server file browser that starts from the current
            // value d. The browser's returned string becomes the result, and an empty string is
            // returned whenever no usable connection is obtained.
            this.ServerFilePathEditor.ShowAsyncInputPicker(Global.GetImageSource("file-open"), "Open file download window at the local file system", async (d) => {
                Mouse.OverrideCursor = Cursors.Wait;
                // Connection to the server in order to call FileBrowserDialog.ShowDialog with server support
                IServerConnection _morphServerClient = null;
                try {
                    _morphServerClient = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(), CancellationToken.None);
                    // The cursor is reset in both branches before any dialog appears, so neither
                    // the error box nor the file browser is shown under the wait cursor.
                    Mouse.OverrideCursor = null; // Restore the mouse cursor back to the default
                } catch(Exception ex) {
                    Mouse.OverrideCursor = null; // Restore the mouse cursor back to the default
                    // A failed connection is reported here and ends the picker with an empty
                    // result; the exception is not rethrown.
                    MessageDialogs.ShowError("The "+ Global.MorphServerProductName +" assigned to the current "+Global.ProductName+" License is down. Unable to retrieve the "+Global.MorphServerProductName+" User Profiles.\nFor more information, please see the '"+Global.DebugLogPath+"' log file.\n"+ex.Message, this);
                    return string.Empty;
                }
                // A connection that is null or no longer alive also yields an empty result, but
                // without any message.
                if(_morphServerClient != null && _morphServerClient.IsAlive)
                {
                    return FileBrowserDialog.ShowDialog(new ServerFileBrowser(_morphServerClient, true, null), d, null, null, null, false, true, false, string.Empty, null);
                }
                return string.Empty;
            });
            this.DownloadNameEditor.HideListOption();
            // The content type box's action calls BrowseServerFile, a picker over a fixed two-item
            // list, and passes it the box's current text.
            this.ContentTypeBox.ConfigureSyncAction(ImageLoader.GetImage(StringTable.ResolveString(548606018)), "Open data storage server file download window at the local file system", this.BrowseServerFile);
            this.WebBrowserOptionGroup.SetEnumOptionsExcept<HttpResponseFileDownloadWebBrowserOption>(null);
        }
        
        public HttpResponseFileDownload CurrentAction() {
            return ((HttpResponseFileDownload)(this.GetResponse()));
        }
        
        /// <summary>
        /// The path and download name are cloned so edits in the editors do not change the action
        /// until SaveState runs. Visibility is refreshed last because it reads the checkbox
        /// states set just above.
        /// </summary>
        public override void LoadState() {
            this.SetServerFilePath(this.CurrentAction().ServerFilePath.Clone());
            this.SetUseDownloadName(this.CurrentAction().UseDownloadName);
            this.SetDownloadName(this.CurrentAction().DownloadName.Clone());
            this.SetDeleteAfterDownload(this.CurrentAction().DeleteAfterDownload);
            this.SetUseContentType(this.CurrentAction().UseContentType);
            this.SetContentType(this.CurrentAction().ContentType);
            this.SetWebBrowserOption(this.CurrentAction().WebBrowserOption);
            this.UpdateVisibility();
        }
        
        /// <summary>
        /// Each item records the action, a display name, the old value from the action and the new
        /// value from the control. Fields that are unchanged add nothing, so an untouched form
        /// leaves the collection as it was.
        /// </summary>
        public override void CollectChanges(NamedItemCollection b) {
            if ((this.GetServerFilePath().Equals(this.CurrentAction().ServerFilePath) != true)) {
                b.AddItem(this.CurrentAction(), "Server File Path", this.CurrentAction().ServerFilePath, this.GetServerFilePath());
            }
            if ((this.GetUseDownloadName() != this.CurrentAction().UseDownloadName)) {
                b.AddItem(this.CurrentAction(), "Use Download Name", this.CurrentAction().UseDownloadName, this.GetUseDownloadName());
            }
            // For example, if Use Download Name is unchecked, a changed download name adds no
            // item, even though SaveState still writes it.
            if ((this.GetUseDownloadName() && this.GetDownloadName().Equals(this.CurrentAction().DownloadName) != true)) {
                b.AddItem(this.CurrentAction(), "Download Name", this.CurrentAction().DownloadName, this.GetDownloadName());
            }
            if ((this.GetDeleteAfterDownload() != this.CurrentAction().DeleteAfterDownload)) {
                b.AddItem(this.CurrentAction(), "Delete After Download", this.CurrentAction().DeleteAfterDownload, this.GetDeleteAfterDownload());
            }
            if ((this.GetUseContentType() != this.CurrentAction().UseContentType)) {
                b.AddItem(this.CurrentAction(), "Use Content Type", this.CurrentAction().UseContentType, this.GetUseContentType());
            }
            // Content type is compared after trimming (see GetContentType). With a stored value of
            // text/html, typing "text/html " adds no item, and while Use Content Type is off no
            // content type item is added at all.
            if ((this.GetUseContentType() && this.GetContentType() != this.CurrentAction().ContentType)) {
                b.AddItem(this.CurrentAction(), "Content Type", this.CurrentAction().ContentType, this.GetContentType());
            }
            if ((this.GetWebBrowserOption() != this.CurrentAction().WebBrowserOption)) {
                b.AddItem(this.CurrentAction(), "Web Browser Option", this.CurrentAction().WebBrowserOption, this.GetWebBrowserOption());
            }
        }
        
        /// <summary>
        /// Writes all seven fields without comparing them. The content type is stored trimmed
        /// because GetContentType trims, so a leading or trailing space never reaches the action.
        /// </summary>
        public override void SaveState() {
            this.CurrentAction().ServerFilePath = this.GetServerFilePath();
            this.CurrentAction().UseDownloadName = this.GetUseDownloadName();
            this.CurrentAction().DownloadName = this.GetDownloadName();
            this.CurrentAction().DeleteAfterDownload = this.GetDeleteAfterDownload();
            this.CurrentAction().UseContentType = this.GetUseContentType();
            this.CurrentAction().ContentType = this.GetContentType();
            this.CurrentAction().WebBrowserOption = this.GetWebBrowserOption();
        }
        
        /// <summary>
        /// Shows the download name and content type editors only while their checkbox is checked.
        /// It reads the checkboxes, so it must run after they are set, as LoadState and the two
        /// click handlers do.
        /// </summary>
        private void UpdateVisibility() {
            WpfUtil.SetVisibility(this.GetUseDownloadName(), this.DownloadNameEditor);
            WpfUtil.SetVisibility(this.GetUseContentType(), this.ContentTypeBox);
        }
        
        private TypifiedText GetServerFilePath() {
            return this.ServerFilePathEditor.TypifiedText;
        }
        
        private void SetServerFilePath(TypifiedText b) {
            this.ServerFilePathEditor.SetValueWithColumns(b, this.GetFirstInput());
        }
        
        private bool GetUseDownloadName() {
            // IsChecked.Value throws InvalidOperationException if the checkbox is null
            // (indeterminate). These reads therefore rely on the checkboxes holding true or false,
            // which the setters below keep.
            return this.UseDownloadNameCheckBox.IsChecked.Value;
        }
        
        private void SetUseDownloadName(bool b) {
            this.UseDownloadNameCheckBox.IsChecked = new bool?(b);
        }
        
        private TypifiedText GetDownloadName() {
            return this.DownloadNameEditor.TypifiedText;
        }
        
        private void SetDownloadName(TypifiedText b) {
            this.DownloadNameEditor.SetValueWithColumns(b, this.GetFirstInput());
        }
        
        private bool GetDeleteAfterDownload() {
            return this.DeleteAfterDownloadCheckBox.IsChecked.Value;
        }
        
        private void SetDeleteAfterDownload(bool b) {
            this.DeleteAfterDownloadCheckBox.IsChecked = new bool?(b);
        }
        
        private bool GetUseContentType() {
            return this.UseContentTypeCheckBox.IsChecked.Value;
        }
        
        private void SetUseContentType(bool b) {
            this.UseContentTypeCheckBox.IsChecked = new bool?(b);
        }
        
        private string GetContentType() {
            return this.ContentTypeBox.Text.Trim();
        }
        
        private void SetContentType(string b) {
            this.ContentTypeBox.Text = b;
        }
        
        private HttpResponseFileDownloadWebBrowserOption GetWebBrowserOption() {
            // The enum value is taken to be the selected position in the group, so the group's
            // items have to follow the enum's numeric order. SetWebBrowserOption relies on the
            // same mapping in reverse.
            return ((HttpResponseFileDownloadWebBrowserOption)(this.WebBrowserOptionGroup.SelectedIndex));
        }
        
        private void SetWebBrowserOption(HttpResponseFileDownloadWebBrowserOption b) {
            this.WebBrowserOptionGroup.SelectedIndex = ((int)(b));
        }
        
        private void OnUseDownloadNameClick(object b, RoutedEventArgs d) {
            this.UpdateVisibility();
        }
        
        private void OnUseContentTypeClick(object b, RoutedEventArgs d) {
            this.UpdateVisibility();
        }
        
        /// <summary>
        /// Shows a selection window over the fixed list with the current text passed in as the
        /// starting value through the ref argument. When the window is accepted, the chosen item's
        /// string is returned; otherwise null is returned.
        /// </summary>
        protected string BrowseServerFile(string b) {
            System.Collections.Generic.List<string> c = new System.Collections.Generic.List<string>();
            c.Add("Morph");
            c.Add("Storage");
            object d = b;
            if (SelectFromItemsWindow.ShowPicker(c, ref d, null, "Open data storage server file download window at the local file system", Window.GetWindow(this))) {
                return d.ToString();
            }
            else {
                return null;
            }
        }
    }
}
