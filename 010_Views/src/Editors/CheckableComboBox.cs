/*
 * Wraps an EnumComboBox2 as the content of a checkable control and forwards item, selection and
 * enabled-state calls to it. The inner combo box exists only once CreateContent has run, so every
 * other member depends on that call having happened first.
 */
namespace Editors
{
	using System;
	using System.Windows;
	using System.Windows.Controls;

	internal sealed class CheckableComboBox : CheckableControlBase
	{
		#region Fields

		private EnumComboBox2 container;

		#endregion Fields

		#region Constructors

		public CheckableComboBox()
		{
		}

		#endregion Constructors

		#region Methods

		protected override void OnChecked(RoutedEventArgs e)
		{
			base.OnChecked(e);
			container.SelectedIndex = SelectedItemIndex;
		}

		protected override UIElement CreateContent()
		{
			container = new EnumComboBox2()
			{
				Focusable = false,
				dje_zBKPR9XQZ_ejd = Orientation.Vertical,
			};
			// When the inner combo box fires this event, dbm runs first and then SelectionChanged
			// is raised with this wrapper as sender, so listeners never see the inner control.
			container.dje_zWJYZK2G7_ejd += new Morph.CSContracts.StringEventHandler((sender, e) =>
			{
				dbm();
				OnSelectionChanged(EventArgs.Empty);
			});
			return container;
		}

		public bool GetEnabled() => container.IsEnabled;

		public void SetEnabled(bool value) => container.IsEnabled = value;

		public void AddItem(string item) => container.qrc(item);

		public void ClearItems() => container.qrd();

		#endregion Methods

		#region Properties

		public string SelectedValue
		{
			get => container.dje_zEVJF83N5_ejd;
			set => container.dje_zEVJF83N5_ejd = value;
		}

		public int SelectedItemIndex
		{
			get => container.SelectedIndex;
			set => container.SelectedIndex = value;
		}

		#endregion Properties

		public bool TrySetItem(string v1, string v2) => container.qrn(v1, v2);

		public string GetSelectedText() => container.qrk(container.SelectedIndex);

		public void SelectItem(string key) => container.SelectedIndex = container.qrm(key);

		public event EventHandler SelectionChanged;

		protected void OnSelectionChanged(EventArgs e)
		{
			// With no subscribers the null-conditional invoke does nothing.
			SelectionChanged?.Invoke(this, e);
		}
	}
}
