/*
 * Backs a chart-properties panel whose controls edit a chart that is reached through
 * bmf().drs().hhn(). The constructor calls fux on the style selector twice and on the composition
 * selector three times. The Get* overrides supply the model, texts and icon to the base class.
 * Each change handler passes the current chart, a resource string, the control's new value and a
 * flag back through bmf().drs().hhn.
 */
#region Usings

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Charting;
#endregion


namespace Editors
{
	/// <summary />
	internal sealed partial class ChartDesigner : ChartPropertiesBase
	{
		/// <summary />
		public ChartDesigner ()
		{
			this.InitializeComponent();
			
			// The selectors hand back ints that GetChartStyle and GetBarComposition cast straight
			// to enums. So the order of these fux calls has to line up with the numeric values of
			// ChartStyle and BarCompositionType.
			this.styleSelector.fux(
				ResourceStrings.ade(-272419289),
				null,
				null,
				null,
				true,
				Orientation.Vertical,
				null);
				
			this.styleSelector.fux(
				ResourceStrings.ade(-272419120),
				null,
				null,
				null,
				true,
				Orientation.Vertical,
				null);
			
			this.compositionSelector.fux(
				ResourceStrings.ade(-272419129),
				null,
				null,
				null,
				null);
				
			this.compositionSelector.fux(
				ResourceStrings.ade(-272419081),
				null,
				null,
				null,
				null);
				
			this.compositionSelector.fux(
				ResourceStrings.ade(-272419099),
				null,
				null,
				null,
				null);
		}
		
		#region Methods
		
		/// <summary />
		public override object GetModel ()
		{
			return GetChart ();
		}
		
		/// <summary />
		public override string GetTitle ()
		{
			return ResourceStrings.ade (-272419094);
		}
		
		/// <summary />
		public override string GetSubtitle ()
		{
			return ResourceStrings.ade (-272419199);
		}
		
		/// <summary />
		public override string GetDescription ()
		{
			return ResourceStrings.ade (-272419147);
		}
		
		/// <summary />
		public override ImageSource GetIcon ()
		{
			return AppActions.ijl (ResourceStrings.ade (-272420799));
		}
		
		/// <summary />
		public override bool IsReadOnly ()
		{
			return false;
		}
		
		/// <summary>
		/// Nothing caches the chart. Each handler fetches it again here, so edits always go to
		/// whichever chart bmf().drs() currently returns.
		/// </summary>
		private Chart GetChart ()
		{
			return bmf ().drs ().hhn ();
		}
		
		private void OnTableChanged (object sender, EventArgs v)
		{
			// Only the table change passes true as the last argument; the style and composition
			// handlers pass false.
			bmf ().drs ().hhn (GetChart (), ResourceStrings.ade (-272419502), GetTable (), true);
		}
		
		private void OnStyleChanged (object sender, EventArgs v)
		{
			bmf ().drs ().hhn (GetChart (), ResourceStrings.ade (-272419508), GetChartStyle (), false);
		}
		
		private void OnCompositionChanged (object sender, EventArgs v)
		{
			bmf ().drs ().hhn (GetChart (), ResourceStrings.ade (-272419472), GetBarComposition (), false);
		}
		
		private void OnEditCategoryClicked (object sender, RoutedEventArgs v)
		{
			// Only the first category is edited; nothing happens if the chart has no categories.
			var categories = GetChart ().Categories;
			if (categories.Count == 0)
				return;
			bmf ().drs (new CategoryEditor (categories[0]));
		}
		
		private void OnSeriesChanged (object sender, EventArgs v)
		{
			// Only the event args are forwarded. The sender is dropped, so OnDataChanged cannot
			// tell which control raised the change.
			OnDataChanged (v);
		}
		
		private void OnEditChartClicked (object sender, RoutedEventArgs v)
		{
			bmf ().drs (new ChartEditorDialog (GetChart ()));
		}
		
		private Table GetTable ()
		{
			return this.tableSource.jgf ();
		}
		
		/// <summary />
		public ChartStyle GetChartStyle ()
		{
			// The raw int from jti is cast without a range check, so a value outside ChartStyle's
			// members still comes back as a ChartStyle.
			return (ChartStyle)this.styleSelector.jti ();
		}
		
		/// <summary />
		public void SetChartStyle (ChartStyle style)
		{
			// Mirrors GetChartStyle: the enum's numeric value is used as the selector value.
			this.styleSelector.fux ((int)style);
		}
		
		/// <summary />
		public BarCompositionType GetBarComposition ()
		{
			return (BarCompositionType)this.compositionSelector.jti ();
		}
		
		/// <summary />
		public void SetBarComposition (BarCompositionType composition)
		{
			this.compositionSelector.fux ((int)composition);
		}
		#endregion
	}
}
