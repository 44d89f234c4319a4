namespace Editors {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Morph.CSContracts;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;

    /// <summary>
    /// UI control for specifing a link.
    /// </summary>
    internal sealed class NoteLinkPanel : UserControl {
        /// <summary>
        /// The note property.
        /// </summary>
        public static readonly DependencyProperty NoteProperty = DependencyProperty.Register(StringTable.Get(1647214975),
                typeof(string), typeof(NoteLinkPanel),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnNoteChanged));

        /// <summary>
        /// The note text.
        /// </summary>
        private string noteText = string.Empty;

        /// <summary>
        /// The note control.
        /// </summary>
        private TextBlock noteBlock;

        /// <summary>
        /// The note tool tip.
        /// </summary>
        private ToolTip noteToolTip;

        /// <summary>
        /// The note text control in tool tip.
        /// </summary>
        private TextBlock toolTipBlock;

        /// <summary>
        /// The link.
        /// </summary>
        private Views.LinkTextBlock linkBlock;

        /// <summary>
        /// Zero shows the whole note wrapped; any other value shows only the first line and puts
        /// the full text in a tool tip.
        /// </summary>
        private int wrapMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="NoteLinkPanel"/> class.
        /// </summary>
        public NoteLinkPanel() {
            var grid = new Grid();
            // A 6-unit first column holds the colored bar; the star column holds the note and the
            // link.
            WpfUtil.AddGridColumns(grid, new[] { new GridLength(6), new GridLength(1, GridUnitType.Star) });
            WpfUtil.AddGridRows(grid, new[] { GridLength.Auto, GridLength.Auto });

            // The bar spans both rows so it runs beside the note and the link together.
            WpfUtil.AddToGrid(new Rectangle { Fill = (Brush)Application.Current.FindResource(StringTable.Get(1647214846)) }, grid, 0, 0, 1, 2);
            noteBlock = ControlFactory.CreateTextBlock(null, new Thickness(10, 5, 5, 5), HorizontalAlignment.Stretch,
                VerticalAlignment.Center, false, true, false, null);
            // Caps the note height so a long wrapped note cannot grow the panel without limit.
            noteBlock.MaxHeight = 60;
            WpfUtil.AddToGrid(noteBlock, grid, 1, 0, 1, 1);
            linkBlock = ControlFactory.CreateLinkTextBlock(string.Empty, new Thickness(10, 5, 5, 5), OnLinkClick, HorizontalAlignment.Left,
                VerticalAlignment.Center, null, null, false, true, null);
            // The link stays hidden until SetLink supplies a link with a URL.
            WpfUtil.SetVisibility(false, new UIElement[] { linkBlock });
            WpfUtil.AddToGrid(linkBlock, grid, 1, 1, 1, 1);
            var border = ControlFactory.CreateBorder(grid, StringTable.Get(1647214929), StringTable.Get(1647310075), new Thickness(0), null, null, null);
            Content = border;
            toolTipBlock = ControlFactory.CreateTextBlock(null, null, HorizontalAlignment.Stretch,
                VerticalAlignment.Center, true, false, false, null);
            noteToolTip = new ToolTip() { MaxWidth = 600, Content = toolTipBlock };
        }

        public int WrapMode {
            get { return wrapMode; }
            set { wrapMode = value; }
        }

        /// <summary>The link click handler.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event parameters.</param>
        private void OnLinkClick(object sender, RoutedEventArgs e) {
            // Reads the field into a local so the null check and the use see the same link even if
            // SetLink runs in between.
            var currentLink = link;
            if (currentLink != null) {
                ProcessLauncher.OpenTarget(currentLink.Url, null);
            }
        }

        public Link GetLink() {
            return link;
        }

        public void SetLink(Link e) {
            link = e;
            // A link without a URL is treated like no link at all; when the label is empty, the
            // default label is shown.
            if (link != null && !string.IsNullOrEmpty(link.Url)) {
                linkBlock.LinkText = string.IsNullOrEmpty(link.Label) ? link.DefaultLabel : link.Label;
                linkBlock.ToolTip = link.Url;
            }
            else {
                linkBlock.LinkText = string.Empty;
                linkBlock.ToolTip = null;
            }

            // Visibility follows the resulting text, so an empty label on both sides also hides
            // the link.
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(linkBlock.LinkText), new UIElement[] { linkBlock });
        }

        public string GetLinkUrl() {
            return link?.Url;
        }

        /// <summary>Called when the note changed.</summary>
        /// <param name="e">The panel.</param>
        /// <param name="s">The event parameters.</param>
        /// <remarks>
        /// It updates the text of the note control and its tool tip.
        /// Nothing is displayed when the note is null or empty.
        /// Only the first line is displayed in the note control if the wrap mode is not zero;
        /// otherwise the whole note is displayed in the note control.
        /// </remarks>
        private static void OnNoteChanged(DependencyObject e, DependencyPropertyChangedEventArgs s) {
            var panel = (NoteLinkPanel)e;
            panel.ApplyNote((string)s.NewValue);
        }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        public string Note {
            get { return (string)GetValue(NoteProperty); }
            set { SetValue(NoteProperty, value); }
        }

        public void ApplyNote(string e) {
            // Null becomes an empty string, so GetNote never returns null.
            noteText = e ?? string.Empty;
            if (!string.IsNullOrEmpty(noteText)) {
                // WrapMode is read only here, so changing it has no effect until the note is
                // applied again.
                if (WrapMode == 0) {
                    // display the full observation
                    noteBlock.TextWrapping = TextWrapping.Wrap;
                    noteBlock.Text = noteText;
                }
                else {
                    noteBlock.TextWrapping = TextWrapping.NoWrap;
                    // With no separator present, Split returns one element and the note is shown
                    // whole.
                    var lines = noteText.Split(new[] { StringTable.Get(1647310036) }, System.StringSplitOptions.None);
                    if (lines.Length == 1) {
                        noteBlock.Text = noteText;
                    }
                    else {
                        // only display the first line
                        noteBlock.Text = StringUtil.AppendIfNotEndsWith(lines[0], StringTable.Get(1647214964), false);
                    }

                    // tool tip text
                    toolTipBlock.Text = noteText;
                    // In wrap mode zero the tool tip set by an earlier call is not cleared; only
                    // an empty note resets it.
                    ToolTip = noteToolTip;
                }

                WpfUtil.SetVisibility(true, new UIElement[] { noteBlock });
            }
            else {
                WpfUtil.SetVisibility(false, new UIElement[] { noteBlock });
                ToolTip = null;
            }
        }

        public string GetNote() {
            return noteText;
        }

        private Link link;
    }
}
