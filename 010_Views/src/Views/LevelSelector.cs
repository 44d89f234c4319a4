/*
 * Lets the user pick a level with a slider, reading and writing the slider's double value as a
 * ColumnCollection through an int cast. Moving the slider updates the thumb tooltip with the
 * level's enum description and raises valueChanged for handlers added through AddValueChanged.
 * Disabling the control dims the three icons and the caption to 0.3 opacity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Views {
	/// <summary>defining the control for selecting a level with a slider</summary>
	internal sealed partial class LevelSelector : UserControl {
		private System.EventHandler valueChanged;

		public LevelSelector() {
			InitializeComponent();
		}

		private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
			this.iconSmall.Opacity = IsEnabled ? 1.0 : 0.3;
			this.iconMedium.Opacity = IsEnabled ? 1.0 : 0.3;
			this.iconLarge.Opacity = IsEnabled ? 1.0 : 0.3;
			this.captionText.Opacity = IsEnabled ? 1.0 : 0.3;
		}

		private void OnLevelSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			levelSlider.SetThumbToolTip(GetLevel().GetEnumDescription());
			OnValueChanged(e);
		}

		public ColumnCollection GetLevel() {
			// The double is truncated toward zero before the enum cast, so a slider value of 2.7
			// gives the level with value 2.
			return (ColumnCollection) (int) levelSlider.Value;
		}

		public void SetLevel(ColumnCollection level) {
			levelSlider.Value = (double) (int) level;
		}

		public void AddValueChanged(System.EventHandler handler) {
			valueChanged += handler;
		}

		public void RemoveValueChanged(System.EventHandler handler) {
			valueChanged -= handler;
		}

		protected void OnValueChanged(System.EventArgs e){
			// Copies the delegate first, so a handler removed between the null check and the call
			// cannot cause a null invocation.
			var handler = valueChanged;
			if (handler != null)
				handler(this,e);
		}
	}
}
