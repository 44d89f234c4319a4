using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
	internal sealed class SelectFromItemsWindow : global::Views.DialogWindowBase, global::System.Windows.Markup.IComponentConnector
	{
		private string _filterProperty = string.Empty;

		private IEnumerable _sourceItems;

		private object _selectedObject;

		private int _selectedPosition;

		internal global::Views.ValidatedTextBox FilterBox;

		internal global::Views.CheckableListBox ItemList;

		internal global::System.Windows.Controls.Button OkButton;

		internal global::System.Windows.Controls.Button CancelButton;

		private bool _contentLoaded;

		public SelectFromItemsWindow()
		{
			InitializeComponent();
			Loaded += dje_z6PHPTE8FC3ETRDA_ejd;
		}

		public IEnumerable GetSourceItems()
		{
			return _sourceItems;
		}

		public void SetSourceItems(IEnumerable items)
		{
			_sourceItems = items;
		}

		public object GetSelectedObject()
		{
			return _selectedObject;
		}

		public void SetSelectedObject(object item)
		{
			_selectedObject = item;
		}

		public int GetSelectedPosition()
		{
			return _selectedPosition;
		}

		public void SetSelectedPosition(int position)
		{
			_selectedPosition = position;
		}

		public string GetFilterProperty()
		{
			return _filterProperty;
		}

		public void SetFilterProperty(string propertyName)
		{
			_filterProperty = propertyName;
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			this.SizeToContent = SizeToContent.Manual;
			this.ResizeMode = ResizeMode.CanResizeWithGrip;
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			WpfUtil.FocusListBoxItem(ItemList, ItemList.SelectedItem);
		}

		private void dje_z6PHPTE8FC3ETRDA_ejd(object sender, RoutedEventArgs e)
		{
			RefreshItems();
		}

		private void RefreshItems()
		{
			ItemList.ItemsSource = FilterItems(GetSourceItems(), FilterBox.Text);
			if (GetSelectedObject() != null)
			{
				ItemList.SelectedItem = GetSelectedObject();
			}
			else if (GetSelectedPosition() != -1)
			{
				ItemList.SelectedIndex = GetSelectedPosition();
			}
			UpdateOkButton();
		}

		private IEnumerable FilterItems(IEnumerable items, string filter)
		{
			if (string.IsNullOrEmpty(filter))
			{
				return items;
			}
			ArrayList arrayList = new ArrayList();
			foreach (object item in items)
			{
				if (item == null)
				{
					continue;
				}
				if (!string.IsNullOrEmpty(GetFilterProperty()))
				{
					object propertyValue = ReflectionUtil.GetPropertyValue(item, GetFilterProperty());
					if (propertyValue != null && StringUtil.StringContainsCaseInsensitive(propertyValue.ToString(), filter))
					{
						arrayList.Add(item);
					}
				}
				else if (StringUtil.StringContainsCaseInsensitive(item.ToString(), filter))
				{
					arrayList.Add(item);
				}
			}
			return arrayList;
		}

		private void dje_zHQAHK2UXNF55U4Z_ejd(object sender, TextChangedEventArgs e)
		{
			RefreshItems();
		}

		private void dje_zRBD9XLCSRD6H9SB4E9TR3_ejd(object sender, ObjectEventArgs e)
		{
			AcceptSelection();
		}

		private void dje_zNRQPKWJMPD4K6TUFDAHNW_ejd(object sender, SelectionChangedEventArgs e)
		{
			UpdateOkButton();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			AcceptSelection();
		}

		private void UpdateOkButton()
		{
			WpfUtil.EnableControls(ItemList.SelectedItem != null, new UIElement[1] { OkButton });
		}

		private void AcceptSelection()
		{
			if (ItemList.SelectedItem != null)
			{
				SetSelectedObject(ItemList.SelectedItem);
				SetSelectedPosition(ItemList.SelectedIndex);
				this.DialogResult = true;
			}
		}

		public void ApplyFilter(string propertyName)
		{
			SetFilterProperty(propertyName);
			ItemList.Configure(false, propertyName, null, null, null, null);
		}

		public static bool ShowPicker(IEnumerable items, ref object selected, string filterProperty, string title, Window owner)
		{
			SelectFromItemsWindow window = new SelectFromItemsWindow();
			window.SetSourceItems(items);
			window.SetSelectedObject(selected);
			window.Title = ((!string.IsNullOrEmpty(title)) ? title : AppUtil.GetApplicationProductName());
			SelectFromItemsWindow dialog = window;
			if (owner != null)
			{
				dialog.Owner = owner;
			}
			if (!string.IsNullOrEmpty(filterProperty))
			{
				dialog.ApplyFilter(filterProperty);
			}
			bool flag = dialog.ShowDialog().Value;
			if (flag)
			{
				selected = dialog.GetSelectedObject();
			}
			return flag;
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri(ResourceStrings.ResolveString(548531240), UriKind.Relative);
				Application.LoadComponent((object)this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		internal Delegate CreateHandler(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				FilterBox = (global::Views.ValidatedTextBox)target;
				FilterBox.TextChanged += dje_zHQAHK2UXNF55U4Z_ejd;
				break;
			case 2:
				ItemList = (global::Views.CheckableListBox)target;
				ItemList.ItemDoubleClick += dje_zRBD9XLCSRD6H9SB4E9TR3_ejd;
				ItemList.SelectionChanged += dje_zNRQPKWJMPD4K6TUFDAHNW_ejd;
				break;
			case 3:
				OkButton = (global::System.Windows.Controls.Button)target;
				OkButton.Click += OkButton_Click;
				break;
			case 4:
				CancelButton = (global::System.Windows.Controls.Button)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
