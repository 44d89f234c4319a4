/*
 * Property editor for a PDF report title, covering the text expression, one of three font sizes,
 * the alignment and the colour. Each handler writes its own change to the model immediately
 * through SetProperty, passing the old and new values. A handler writes only when the control's
 * value differs from the model's value. Alignment and colour are held in WPF types in the controls
 * and are mapped to or from the model's types for every comparison and write.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.FSContracts;
using Morph.Wpf.Common.Mappers;


namespace Views
{
    internal sealed partial class ReportTitleView : ReportObjectEditor
    {
        /// <summary>
        /// The title being edited. It is set once in the constructor and read by every handler.
        /// </summary>
        private ReportTitle ReportTitle;

        public ReportTitleView(ReportTitle reportTitle)
        {
            InitializeComponent();
            AlignmentOptions.AddImageButton(ResourceStrings.ResolveString(548470823), global::Morph.Global.GetReportImageSource("textleft_independent_16"), null, null, null, null, false, Orientation.Vertical, TextAlignment.Left);
            AlignmentOptions.AddImageButton(ResourceStrings.ResolveString(548526852), global::Morph.Global.GetReportImageSource("textcenter_independent_16"), null, null, null, null, false, Orientation.Vertical, TextAlignment.Center);
            AlignmentOptions.AddImageButton(ResourceStrings.ResolveString(548472796), global::Morph.Global.GetReportImageSource("textright_independent_16"), null, null, null, null, false, Orientation.Vertical, TextAlignment.Right);
            // The order of these buttons defines the font sizes. GetFontSize casts the selected
            // index straight to FontSize, so the first button is FontSize value 0, the second is 1
            // and the third is 2.
            FontSizeOptions.AddImageButton(ResourceStrings.ResolveString(548537052), global::Morph.Global.GetReportImageSource("calendar_independent_16"), null, null, null, null, false, Orientation.Vertical, null);
            FontSizeOptions.AddImageButton(ResourceStrings.ResolveString(548537040), global::Morph.Global.GetReportImageSource("user_independent_16"), null, null, null, null, false, Orientation.Vertical, null);
            FontSizeOptions.AddImageButton(ResourceStrings.ResolveString(548526823), global::Morph.Global.GetReportImageSource("wgb_independent_16"), null, null, null, null, false, Orientation.Vertical, null);
            // The picker's palette is ReportText.StandardColors, converted to WPF colours.
            ColorPicker.SetPalette(ReportText.StandardColors.Select(x => global::Morph.Wpf.Common.Mappers.WpfColorMapper.ToWindowsColor(x)).ToList());
            ReportTitle = reportTitle;
        }

        public override string Title => ResourceStrings.ResolveString(548641766);

        public override string MiniHelp => ResourceStrings.ResolveString(548526599);

        /// <summary>
        /// Gives the base class the edited title as a ReportObject.
        /// </summary>
        public override ReportObject ReportObject => ReportTitle;

        /// <summary>
        /// Loads the model into the controls. If setting a selector raises its changed handler,
        /// that handler finds the value equal to the model's value and writes nothing.
        /// </summary>
        public override void ShowPropertiesOverride()
        {
            Text = ReportTitle.Text.Clone();
            SetFontSize(ReportTitle.FontSize);
            SetAlignment(WpfTextAlignmentMapper.ToWindowsAlignment(ReportTitle.Alignment));
            SetColor(WpfColorMapper.ToWindowsColor(ReportTitle.Color));
        }

        private void ApplyTextChange()
        {
            // This runs on lost focus, on Enter and on the box's edited event, so one edit can
            // trigger it several times. After the first write the box equals the model, so
            // pressing Enter and then leaving the box writes only once.
            if (!Text.Equals(ReportTitle.Text))
            {
                // The model receives a clone rather than the box's own expression instance.
                this.SetProperty<global::Morph.CSContracts.PdfReporting.ReportTitle, global::Morph.CSContracts.TypifiedExpression>(title => title.Text, ReportTitle.Text, Text.Clone());
                // Reloads the box from the model after the write, so the box shows what the model
                // now holds.
                Text = ReportTitle.Text.Clone();
            }
        }

        private void OnTextLostFocus(object sender, RoutedEventArgs e) => ApplyTextChange();

        private void OnTextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ApplyTextChange();
                // Marks Enter as handled once the text has been applied.
                e.Handled = true;
            }
        }

        private void OnTextEdited(object sender, System.EventArgs e) => ApplyTextChange();

        private void OnFontSizeChanged(object sender, System.EventArgs e)
        {
            if (GetFontSize() != ReportTitle.FontSize)
                this.SetProperty<global::Morph.CSContracts.PdfReporting.ReportTitle, global::Morph.CSContracts.FontSize>(title => title.FontSize, ReportTitle.FontSize, GetFontSize());
        }

        private void OnAlignmentChanged(object sender, System.EventArgs e)
        {
            // Compares using WPF alignment values and converts back with ToMorphAlignment for the
            // write.
            if (GetAlignment() != WpfTextAlignmentMapper.ToWindowsAlignment(ReportTitle.Alignment))
                this.SetProperty<global::Morph.CSContracts.PdfReporting.ReportTitle, global::Morph.CSContracts.PdfReporting.TextAlignmentModel>(title => title.Alignment, ReportTitle.Alignment, WpfTextAlignmentMapper.ToMorphAlignment(GetAlignment()));
        }

        private void OnColorChanged(object sender, System.EventArgs e)
        {
            // Reading uses WpfColorMapper, while the write converts back with
            // WpfColorGradientMapper.ToColorStruct.
            if (GetColor() != WpfColorMapper.ToWindowsColor(ReportTitle.Color))
                this.SetProperty<global::Morph.CSContracts.PdfReporting.ReportTitle, global::Morph.FSContracts.ColorStruct>(title => title.Color, ReportTitle.Color, global::Morph.Wpf.Common.Mappers.WpfColorGradientMapper.ToColorStruct(GetColor()));
        }

        private TypifiedExpression Text
        {
            get => TitleExpressionBox.TypifiedExpression;
            set => TitleExpressionBox.TypifiedExpression = value;
        }

        public FontSize GetFontSize() => (FontSize)FontSizeOptions.SelectedIndex;

        public void SetFontSize(FontSize value) => FontSizeOptions.SelectedIndex = (int)value;

        public Color GetColor() => ColorPicker.GetSelectedColor();

        public void SetColor(Color value) => ColorPicker.SetSelectedColor(value);

        /// <summary>
        /// The alignment comes from the selected button's tag, which the constructor sets to a
        /// TextAlignment value.
        /// </summary>
        public TextAlignment GetAlignment() => (TextAlignment)AlignmentOptions.GetSelectedTag();

        public void SetAlignment(TextAlignment value) => AlignmentOptions.SelectByTag(value);
    }
}
