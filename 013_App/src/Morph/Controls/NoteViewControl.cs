/*
 * Shows a note text on a bordered background, with a narrow coloured strip on the left and an
 * optional hyperlink row underneath. Setting the Note dependency property runs SetNote. With
 * MaxLines at zero, SetNote wraps the whole note; otherwise it shows only the first line and puts
 * the full note in a tooltip. Setting Link fills in the hyperlink label and shows or hides it, and
 * clicking the hyperlink passes the link's Url to ProcessHelper.Start.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Util;

namespace Morph.Controls
{
    internal class NoteViewControl : UserControl
    {
        TextBlock _tbNote;

        ToolTip _toolTip;
        TextBlock _tbToolTip;

        HyperlinkLabel _lnkLink;
        Link _link;

        public int MaxLines { get; set; }
        string _note = String.Empty;

        public string DefaultLinkLabel { get; set; } = "More";

        public NoteViewControl()
        {
            Grid g = new Grid();
            // A fixed 6-unit column holds the strip and a star column holds the content; the two
            // auto rows are the note and the link.
            g.AddGridColumns(new GridLength(6), new GridLength(1, GridUnitType.Star));
            g.AddGridRows(GridLength.Auto, GridLength.Auto);

            Rectangle rect = new Rectangle();
            rect.Fill = (Brush) System.Windows.Application.Current.FindResource("NoteLeftBrushHover");
            WpfUtil.AddToGrid(rect, g, 0, 0, 1, 2);

            _tbNote = ControlFactories.CreateTextBlock(null, new Thickness(10, 5, 5, 5));
            // The note height is capped at 60 even in wrapping mode, so a long note is clipped
            // rather than growing the control.
            _tbNote.MaxHeight = 60;
            WpfUtil.AddToGrid(_tbNote, g, 1, 0, 1, 1);

            _lnkLink = ControlFactories.CreateHyperlinkLabel(string.Empty, new Thickness(10, 5, 5, 5), lnkLink_Click);
            WpfUtil.SetVisibility(false, _lnkLink);
            WpfUtil.AddToGrid(_lnkLink, g, 1, 1, 1, 1);

            Border b = ControlFactories.CreateBorder(g, "NoteBackgroundBrush", "NormalBorderBrush", new Thickness(0));
            Content = b;

            _tbToolTip = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap
            };

            // The tooltip is built once and reused; it is attached only when a MaxLines limit is
            // set.
            _toolTip = new ToolTip()
            {
                MaxWidth = 600,
                Content = _tbToolTip
            };
        }

        void lnkLink_Click(object sender, RoutedEventArgs e)
        {
            if (_link != null)
                ProcessHelper.Start(_link.Url);
        }

        public Link Link
        {
            get { return _link; }

            set
            {
                _link = value;

                if (_link != null)
                {
                    // A link with an empty label falls back to DefaultLinkLabel, which is "More"
                    // unless changed.
                    _lnkLink.LinkText = String.IsNullOrEmpty(_link.Label)?DefaultLinkLabel:_link.Label;
                    _lnkLink.ToolTip = _link.Url;
                }
                else
                {
                    _lnkLink.LinkText = string.Empty;
                    _lnkLink.ToolTip = null;
                }
                // Visibility follows the label text, so a null link, or an empty DefaultLinkLabel,
                // hides the hyperlink.
                WpfUtil.SetVisibility(!String.IsNullOrEmpty(_lnkLink.LinkText), _lnkLink);
            }
        }

        public string LinkUrl
        {
            get
            {
                return _link?.Url;
            }
        }

        public static readonly DependencyProperty NoteProperty = DependencyProperty.Register("Note", typeof(string), typeof(NoteViewControl),
                                                               new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnNoteChanged));


        private static void OnNoteChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NoteViewControl control = (NoteViewControl)obj;
            control.SetNote((string)args.NewValue);
        }

        public string Note
        {
            get { return (string)GetValue(NoteProperty); }

            set { SetValue(NoteProperty, value); }
        }

        public void SetNote(string value)
        {
            // Null is stored as empty, so GetNote never returns null.
            _note = value ?? String.Empty;

            if (!String.IsNullOrEmpty(_note))
            {
                // Only zero versus nonzero matters; any nonzero MaxLines shows just the first
                // line.
                if (this.MaxLines == 0)
                {    
                    _tbNote.TextWrapping = TextWrapping.Wrap;
                    _tbNote.Text = _note;
                }
                else
                {
                    _tbNote.TextWrapping = TextWrapping.NoWrap;
                    
                    // Only "\r\n" splits lines; text with bare "\n" breaks counts as one line and
                    // is shown whole, without wrapping.
                    string[] lines = _note.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    
                    if (lines.Length == 1)
                        _tbNote.Text = _note;
                    else
                        _tbNote.Text = lines[0].AppendIfNotEndsWith("...");

                    // The tooltip is attached even for a one-line note.
                    _tbToolTip.Text = this._note;
                    // Show the full note in a tooltip, since the text won't be fully displayed due to MaxLines constraint
                    this.ToolTip = _toolTip;
                }
                WpfUtil.SetVisibility(true, _tbNote);
            }
            else
            {
                WpfUtil.SetVisibility(false, _tbNote);
                // Clearing the tooltip here also removes one left over from an earlier limited
                // note.
                this.ToolTip = null;
            }
        }

        public string GetNote()
        {
            return _note;
        }
    }
}
