/*
 * Property page that edits a chart reached through the editor's current action. It fills the
 * table, style and composition selectors and the category label from that chart, and writes user
 * changes back through the action's SetProperty. RefreshContent detaches each selector's change
 * handler while it loads the chart's current value, then reattaches it, so loading a value is not
 * written back as an edit. Style and composition selections convert to enum values by their
 * integer position in the selector.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Editors
{
    /// <summary>
    /// Interaction logic for ChartPanel.xaml
    /// </summary>
    internal sealed partial class ChartPropertiesPage : CategoryEditorBase
    {
        public ChartPropertiesPage()
        {
            this.InitializeComponent();

            // Two style options are added in this order; GetChartStyle and SetChartStyle cast
            // between ChartStyle and the selector's integer selection, so this order decides which
            // option stands for which ChartStyle value.
            this.StyleSelector.AddOption(ResourceLookup.GetString(167743811), null, null, null, true, Orientation.Vertical, null);
            this.StyleSelector.AddOption(ResourceLookup.GetString(167745202), null, null, null, true, Orientation.Vertical, null);
            // The three composition choices map by position, in the same way, to
            // BarCompositionType values through GetBarCompositionType and SetBarCompositionType.
            this.CompositionSelector.SetOptions(new string[]
            {
                ResourceLookup.GetString(167745187),
                ResourceLookup.GetString(167745171),
                ResourceLookup.GetString(167745165)
            });
        }

        /// <summary>
        /// The edited item is looked up again from the editor's action on each call; it is not
        /// cached in a field.
        /// </summary>
        public override object GetEditedItem() => this.GetChart();

        public override string GetTitle() => "Chart";

        public override string GetSubtitle() => ResourceLookup.GetString(167745249);

        public override string MiniHelp => ResourceLookup.GetString(167745245);

        public override ImageSource GetIcon() => CommandContext.LoadImage("OpenChartX16.png");

        public override bool CanBeDuplicated() => false;

        public override void RefreshContent()
        {
            // The notice text joins two looked-up strings around the container's type name, and
            // the notice is shown only when the container has no tables.
            this.TablesNotice.Text = ResourceLookup.GetString(167709839) + this.GetContainer().TypeName + ResourceLookup.GetString(167745072);
            WpfUtil.SetVisibility(this.GetContainer().Tables.Count == 0, this.TablesNotice);

            // Detaching here stops LoadTables' initial selection from raising
            // TableSelector_SelectionChanged, which would call SetProperty with the table already
            // on the chart.
            this.TableSelector.SelectionChanged -= TableSelector_SelectionChanged;
            // A chart whose SourceTableName is set but whose SourceTable is null is loaded into
            // the selector by name, using the overload with the extra true argument; in every
            // other case the resolved SourceTable is passed, which may itself be null when no name
            // is set.
            if (!String.IsNullOrEmpty(this.GetChart().SourceTableName) && this.GetChart().SourceTable == null)
            {
                this.TableSelector.LoadTables(this.GetContainer().Tables, this.GetChart().SourceTableName, null, true, null);
            }
            else
            {
                this.TableSelector.LoadTables(this.GetContainer().Tables, this.GetChart().SourceTable, null, null);
            }
            this.TableSelector.SelectionChanged += TableSelector_SelectionChanged;

            // Detaching here keeps SetChartStyle from raising StyleSelector_SelectedValueChanged,
            // which would push the chart's own style back through SetProperty.
            this.StyleSelector.SelectedValueChanged -= StyleSelector_SelectedValueChanged;
            this.SetChartStyle(this.GetChart().Style);
            this.StyleSelector.SelectedValueChanged += StyleSelector_SelectedValueChanged;

            this.CompositionSelector.SelectedValueChanged -= CompositionSelector_SelectedValueChanged;
            this.SetBarCompositionType(this.GetChart().BarCompositionType);
            this.CompositionSelector.SelectedValueChanged += CompositionSelector_SelectedValueChanged;

            // Only the first category is shown and edited, so this requires the chart to have at
            // least one category.
            var category = this.GetChart().Categories[0];
            this.CategoryLabel.Text = category.LongDisplayName;
            this.CategoryLabel.ToolTip = category.LongDisplayName;
            // A missing category gets the warning icon; otherwise any earlier icon is cleared by
            // passing null.
            this.CategoryLabel.SetIcon(category.IsMissing ? CommandContext.GetWarningIcon() : null);

            // The preview is bound to the same action as this page and takes the page as its
            // owner.
            this.Preview.SetAction(this.GetEditor().GetAction());
            this.Preview.SetOwner(this);
        }

        private Chart GetChart()
            => this.GetEditor().GetAction().GetChart();

        /// <summary>
        /// The table change passes true as the final SetProperty argument, while the style and
        /// composition handlers pass false.
        /// </summary>
        private void TableSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
            => this.GetEditor().GetAction().SetProperty(this.GetChart(), ResourceLookup.GetString(167714223), this.GetSelectedTable(), true);

        private void StyleSelector_SelectedValueChanged(object sender, EventArgs e)
            => this.GetEditor().GetAction().SetProperty(this.GetChart(), ResourceLookup.GetString(167745032), this.GetChartStyle(), false);

        private void CompositionSelector_SelectedValueChanged(object sender, EventArgs e)
            => this.GetEditor().GetAction().SetProperty(this.GetChart(), ResourceLookup.GetString(167745028), this.GetBarCompositionType(), false);

        private void CategoryLabel_Click(object sender, RoutedEventArgs e)
            => this.GetEditor().OpenPage(new CategoryPropertiesPage(this.GetChart().Categories[0]));

        /// <summary>
        /// A change inside the preview is raised again as this page's own content-changed
        /// notification.
        /// </summary>
        private void Preview_Changed(object sender, EventArgs e)
            => this.OnContentChanged(e);

        private void EditChart_Click(object sender, RoutedEventArgs e)
            => this.GetEditor().OpenPage(new ChartEditAction(this.GetChart()));

        private Table GetSelectedTable()
            => this.TableSelector.GetSelectedTable();

        public ChartStyle GetChartStyle()
            => (ChartStyle)this.StyleSelector.GetSelection();

        public void SetChartStyle(ChartStyle value)
            => this.StyleSelector.SetSelection((int)value);

        public BarCompositionType GetBarCompositionType()
            => (BarCompositionType)this.CompositionSelector.GetSelection();

        public void SetBarCompositionType(BarCompositionType value)
            => this.CompositionSelector.SetSelection((int)value);
    }
}
