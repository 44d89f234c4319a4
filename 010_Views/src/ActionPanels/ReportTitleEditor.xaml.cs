/*
 * Edits a report title: its text expression, one of three font sizes, its alignment and its color.
 * The constructor fills the two selectors and the color picker. LoadFromReport copies the
 * ReportTitle's values into the controls. Each change handler compares a control with the matching
 * Title field and calls LogProperty with the old and new value when they differ. Title is also
 * what GetReportObject hands back to the base class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Reporting;

namespace ActionPanels
{
    internal sealed partial class ReportTitleEditor : ReportEditorBase
    {
        /// <summary>
        /// Report object being edited. It is read for every comparison, returned by GetReportObject
        /// and never replaced after construction.
        /// </summary>
        private readonly ReportTitle Title;

        public ReportTitleEditor(ReportTitle title)
        {
            InitializeComponent();
            // Each alignment item carries its TextAlignment as its value. GetAlignment casts that
            // value back, and SetAlignment looks the item up by it.
            alignmentSelector.AddItem("Beginning!!457", ApplicationContext.GetImage(ResourceStrings.GetString(-1450420972)), null, null, false, Orientation.Vertical, TextAlignment.Left);
            alignmentSelector.AddItem("Middle!!486", ApplicationContext.GetImage(ResourceStrings.GetString(-1450420942)), null, null, false, Orientation.Vertical, TextAlignment.Center);
            alignmentSelector.AddItem("End!!458", ApplicationContext.GetImage(ResourceStrings.GetString(-1450420911)), null, null, false, Orientation.Vertical, TextAlignment.Right);
            // Size items carry no value, so their positions 0, 1 and 2 are cast directly to and
            // from FontSize. The enum's numbering must therefore follow this order.
            sizeSelector.AddItem("1", ApplicationContext.GetImage(ResourceStrings.GetString(-1450420869)), null, null, false, Orientation.Vertical, null);
            sizeSelector.AddItem("2", ApplicationContext.GetImage(ResourceStrings.GetString(-1450420888)), null, null, false, Orientation.Vertical, null);
            sizeSelector.AddItem("3", ApplicationContext.GetImage(ResourceStrings.GetString(-1450420854)), null, null, false, Orientation.Vertical, null);
            colorPicker.RecentlyUsedColors = ApplicationContext.GetRecentColors();
            colorPicker.StandardColors = ApplicationContext.GetSettings().CustomColors.CreateColorPopupColors();
            Title = title;
        }


        public override string GetKindName()
        {
            return "ControlReportTitle!!493";
        }

        public override string GetDisplayName()
        {
            return "Morph.DesktopApp.Controls.ReportTitleControl";
        }

        public override ReportObject GetReportObject()
        {
            return Title;
        }


        public override void LoadFromReport()
        {
            // The expression box gets a Clone() of the title text rather than Title.Text itself.
            SetUserExpression(Title.Text.Clone());
            SetFontSize(Title.FontSize);
            SetAlignment(Title.Alignment);
            SetColor(Title.Color);
        }

        /// <summary>
        /// Shared by the focus-loss, Enter-key and text-change handlers. It logs only when the box
        /// differs from Title.Text, then reloads the box from a fresh clone of Title.Text. Repeated
        /// events without a new edit therefore log nothing more.
        /// </summary>
        private void Internal_CausePropertyChangeLogging()
        {
            if (!GetUserExpression().Equals(Title.Text))
            {
                LogProperty("MSGReportTitleText!!494", Title.Text, GetUserExpression());
                SetUserExpression(Title.Text.Clone());
            }
        }


        #region Event Handlers

        private void Title_LostFocus(object sender, RoutedEventArgs e)
        {
            Internal_CausePropertyChangeLogging();
        }

        private void Title_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Internal_CausePropertyChangeLogging();
                // Marking Return as handled keeps the key from reaching the expression box.
                e.Handled = true;
            }
        }

        private void Title_Changed(object sender, EventArgs e)
        {
            Internal_CausePropertyChangeLogging();
        }

        private void Size_Changed(object sender, EventArgs e)
        {
            // This handler only logs the change. Unlike the text path, the control is not reloaded
            // afterwards, and the alignment and color handlers work the same way.
            if (GetFontSize() != Title.FontSize)
                LogProperty("MSGReportTitleFont!!495", Title.FontSize, GetFontSize());
        }

        private void Alignment_Changed(object sender, EventArgs e)
        {
            if (GetAlignment() != Title.Alignment)
                LogProperty("MSGReportTitleAlignment!!496", Title.Alignment, GetAlignment());
        }

        private void Color_Changed(object sender, EventArgs e)
        {
            if (GetColor() != Title.Color)
                LogProperty("MSGReportTitleColor!!497", Title.Color, GetColor());
        }

        #endregion

        #region Public Methods

        private TypifiedExpression GetUserExpression()
        {
            return expressionBox.TypifiedExpression;
        }

        private void SetUserExpression(TypifiedExpression value)
        {
            expressionBox.TypifiedExpression = value;
        }

        public Morph.CSContracts.FontSize GetFontSize()
        {
            // The selected index 0, 1 or 2 becomes the FontSize value with the same number.
            return (Morph.CSContracts.FontSize)sizeSelector.GetSelectedIndex();
        }

        public void SetFontSize(Morph.CSContracts.FontSize value)
        {
            sizeSelector.SelectIndex((int)value);
        }
        
        public System.Windows.Media.Color GetColor()
        {
            return colorPicker.SelectedColor;
        }

        public void SetColor(System.Windows.Media.Color value)
        {
            colorPicker.SelectedColor = value;
        }

        public TextAlignment GetAlignment()
        {
            // Returns the value stored with the chosen item in the constructor, which is Left,
            // Center or Right.
            return (TextAlignment)alignmentSelector.GetSelectedValue();
        }

        public void SetAlignment(TextAlignment value)
        {
            alignmentSelector.SelectItemByValue(value);
        }

        #endregion
    }
}
