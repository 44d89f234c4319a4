/*
 * Provides a list box whose item containers report double click, mouse release, checkbox toggling,
 * drag start and context menu opening as the list box's own events. The constructor adds event
 * setters to the item container style, so every generated ListBoxItem routes its mouse and menu
 * events into the private handlers below. Those handlers pass on either the item content or the
 * data item. Configure must be called to store the binding paths and build the item template,
 * which is either a text block alone or a checkbox followed by a text block. Border brush and
 * thickness are read and written through the Border template part captured in OnApplyTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;

namespace App
{

	internal sealed class DraggableListBox : ListBox
	{

		/// <summary>
		/// Binding paths are set by Configure and read by BuildItemTree; an empty path produces an
		/// element without that binding.
		/// </summary>
		protected string TextBinding = string.Empty;
		protected string DetailBinding = string.Empty;
		protected string ToolTipBinding = string.Empty;
		protected string IconBinding = string.Empty;
		protected string StatusBinding = string.Empty;
		/// <summary>
		/// Template part found by name in OnApplyTemplate. It stays null when the template has no
		/// such Border, and then the border accessors do nothing or return defaults.
		/// </summary>
		private Border frameBorder;

		private bool showCheckBox;

		public event ObjectEventHandler ItemDoubleClicked;

		private ObjectEventHandler itemReleased;
		private ObjectEventHandler itemChecked;
		private MouseEventHandler dragMoved;
		private ContextMenuEventHandler contextMenuOpening;

		/// <summary>
		/// Position, relative to this list box, of the last left-button press on an item. Null
		/// means no drag is pending, so a drag is reported at most once per press.
		/// </summary>
		private Point? dragStart;

		public DraggableListBox()
		{
			// FindResource throws if a key is not found in the element's resource scope or the
			// application's.
			Style = (Style)FindResource("ListViewStyle_ListBoxCheckboxDisplay");
			ItemContainerStyle = new Style(typeof(ListBoxItem));
			ItemContainerStyle.BasedOn = (Style)FindResource("ListViewStyle_BorderlessCheckboxItem");

			// Event setters in the container style attach these handlers to each ListBoxItem the
			// generator creates, so sender in every item handler is the container.
			ItemContainerStyle.Setters.Add(new EventSetter(ListBoxItem.MouseDoubleClickEvent, new MouseButtonEventHandler(OnItemDoubleClick)));
			ItemContainerStyle.Setters.Add(new EventSetter(ListBoxItem.PreviewMouseDownEvent, new MouseButtonEventHandler(OnItemPreviewMouseDown)));

			ItemContainerStyle.Setters.Add(new EventSetter(ListBoxItem.PreviewMouseMoveEvent, new MouseEventHandler(OnItemPreviewMouseMove)));
			ItemContainerStyle.Setters.Add(new EventSetter(ListBoxItem.PreviewMouseUpEvent, new MouseButtonEventHandler(OnItemPreviewMouseUp)));

			ItemContainerStyle.Setters.Add(new EventSetter(ListBoxItem.ContextMenuOpeningEvent, new ContextMenuEventHandler(OnItemContextMenuOpening)));

			// Forces the template to be applied now so that frameBorder is set before
			// SetBorderBrush runs. Without this call the brush would find no border and be
			// dropped.
			ApplyTemplate();

			SetBorderBrush((Brush)FindResource("SolidColorBrush_Gray"));
		}

		public void Configure(bool withCheckBox, string textBinding, string detailBinding, string toolTipBinding, string iconBinding, string statusBinding)
		{
			// The fields are stored before BuildItemTemplate because BuildItemTree reads
			// showCheckBox and the paths. Calling Configure again replaces the template.
			showCheckBox = withCheckBox;
			TextBinding = textBinding;
			DetailBinding = detailBinding;
			ToolTipBinding = toolTipBinding;
			IconBinding = iconBinding;
			StatusBinding = statusBinding;

			BuildItemTemplate();
		}



		public override void OnApplyTemplate()
		{
			// The as-cast leaves frameBorder null instead of throwing when the part is missing or
			// is not a Border.
			frameBorder = GetTemplateChild("ListBoxFramework") as Border;
			base.OnApplyTemplate();
		}


		/// <summary>
		/// Assigns the template to ItemTemplate as a side effect; Configure ignores the return
		/// value.
		/// </summary>
		private DataTemplate BuildItemTemplate()
		{
			DataTemplate template = new DataTemplate();

			FrameworkElementFactory itemTree = BuildItemTree();

			template.VisualTree = itemTree;

			ItemTemplate = template;
			return template;
		}

		private void OnItemDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ListBoxItem item = (ListBoxItem)sender;

			// Passes the container's Content rather than the container. Marking the event handled
			// stops it from routing further.
			RaiseItemDoubleClicked(new ObjectEventArgs(item.Content));
			e.Handled = true;
		}

		
		public void SelectIndex(int index)
		{
			SelectedIndex = index;
			ScrollIntoView(SelectedItem);
		}

		public string GetSelectedText()
		{
			// Returns null when nothing is selected; otherwise the text is whatever the item's
			// ToString returns.
			return SelectedItem?.ToString();
		}

		
		public Brush GetBorderBrush()
		{
			return frameBorder?.BorderBrush;
		}
		
		public void SetBorderBrush(Brush brush)
		{
			if (frameBorder != null)
			{
				frameBorder.BorderBrush = brush;
			}
		}

		
		public Thickness GetBorderThickness()
		{
			if (frameBorder == null)
			{
				// A zero thickness is returned when the template has no border part.
				return new Thickness(0);
			}

			return frameBorder.BorderThickness;
		}
		
		public void SetBorderThickness(Thickness thickness)
		{
			if (frameBorder != null)
			{
				frameBorder.BorderThickness = thickness;
			}
		}

		
		public void SetContextMenu(ContextMenu menu)
		{
			// A style already in use is sealed and cannot take setters, so a new style based on it
			// is assigned before adding one.
			if (ItemContainerStyle.IsSealed)
			{
				ItemContainerStyle = new Style(typeof(ListBoxItem), ItemContainerStyle);
			}

			if (menu != null)
			{
				ItemContainerStyle.Setters.Add(new Setter(ContextMenuProperty, menu));
			}
			else
			{
				// A null menu is still written as a setter, giving item containers an explicit
				// null ContextMenu.
				ItemContainerStyle.Setters.Add(new Setter(ContextMenuProperty, null));
			}
		}

		private void OnItemContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Forwards the original sender, so subscribers receive the ListBoxItem rather than
			// this list box.
			RaiseContextMenuOpening(sender, e);
		}

		private void OnItemPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Press-to-select and drag tracking apply only in single selection mode; in other
			// modes the default ListBox handling is left alone.
			if (SelectionMode != SelectionMode.Single)
			{
				return;
			}

			ListBoxItem item = sender as ListBoxItem;
			if (item != null)
			{
				// Selects during the preview phase, before child elements such as the checkbox
				// handle the press.
				SelectedItem = ItemContainerGenerator.ItemFromContainer(item);
				item.IsSelected = true;
			}


			if (e.LeftButton == MouseButtonState.Pressed)
			{
				dragStart = e.GetPosition(this);
			}
		}

		private void OnItemPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// Clearing dragStart before raising means further moves during the same press
				// raise nothing.
				if ((dragStart != null) && (WpfHelpers.IsDragBeyondThreshold(dragStart.Value, e.GetPosition(this), 3, 3)))
				{
					dragStart = null;

					RaiseDragMoved(e);
				}
			}
		}

		private void OnItemPreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Ends any pending drag and reports the release with the item content, whether or not
			// a drag was raised.
			dragStart = null;
			RaiseItemReleased(new ObjectEventArgs(((ListBoxItem)sender).Content));
		}

		private void OnCheckBoxToggled(object sender, RoutedEventArgs e)
		{
			CheckBox checkBox = (CheckBox)sender;
			// Walks up from the checkbox inside the template to its containing ListBoxItem.
			// Focusing that item puts keyboard focus on the row, because the checkbox itself is
			// not focusable.
			ListBoxItem item = WpfUtil.FindParentByType<ListBoxItem>(checkBox);
			item.Focus();

			// Maps the container back to the data item it was generated for.
			object data = this.ItemContainerGenerator.ItemFromContainer(item);

			RaiseItemChecked(new ObjectEventArgs(data));
		}

		private FrameworkElementFactory BuildItemTree()
		{
			// With a checkbox, DetailBinding drives IsChecked and ToolTipBinding drives the label
			// tooltip; without one, only TextBinding is used.
			if (showCheckBox)
			{
				FrameworkElementFactory panel = CreateStackPanel();

				panel.AppendChild(CreateCheckBox(DetailBinding));
				panel.AppendChild(CreateLabel(TextBinding, ToolTipBinding, false, 0));

				return panel;
			}

			return CreateLabel(TextBinding, null, false, 0);
		}


		private FrameworkElementFactory CreateStackPanel()
		{
			FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
			panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			return panel;
		}

		private FrameworkElementFactory CreateLabel(string textPath, string toolTipPath, bool bold, int padding)
		{
			FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock));
			textBlock.SetValue(FrameworkElement.NameProperty, "Text");

			if (bold)
			{
				textBlock.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
			}
			textBlock.SetValue(TextBlock.PaddingProperty, new Thickness(padding));
			textBlock.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

			if (!string.IsNullOrEmpty(textPath))
			{
				Binding textBinding = new Binding(textPath);
				textBlock.SetBinding(TextBlock.TextProperty, textBinding);
			}

			if (!string.IsNullOrEmpty(toolTipPath))
			{
				Binding toolTipBinding = new Binding(toolTipPath);
				textBlock.SetBinding(FrameworkElement.ToolTipProperty, toolTipBinding);
			}


			return textBlock;
		}

		private FrameworkElementFactory CreateCheckBox(string checkedPath)
		{
			FrameworkElementFactory checkBox = new FrameworkElementFactory(typeof(CheckBox));
			checkBox.SetValue(FrameworkElement.NameProperty, "CheckBox");
			checkBox.SetValue(FrameworkElement.FocusableProperty, false);
			checkBox.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
			checkBox.SetValue(Control.TemplateProperty, (ControlTemplate)this.FindResource("BorderlessCheckbox"));
			checkBox.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

			if (!string.IsNullOrEmpty(checkedPath))
			{
				Binding binding = new Binding(checkedPath);
				checkBox.SetBinding(ToggleButton.IsCheckedProperty, binding);
			}

			// Checked and Unchecked share one handler, so the checked event fires on every toggle,
			// including changes that arrive through the IsChecked binding.
			checkBox.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(OnCheckBoxToggled));
			checkBox.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(OnCheckBoxToggled));

			return checkBox;
		}

		private FrameworkElementFactory CreateIcon(string sourcePath, string toolTipPath)
		{
			FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
			image.SetValue(FrameworkElement.NameProperty, "Icon");
			image.SetValue(FrameworkElement.FocusableProperty, false);
			image.SetValue(FrameworkElement.MarginProperty, new Thickness(3));
			image.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

			if (!string.IsNullOrEmpty(sourcePath))
			{
				Binding sourceBinding = new Binding(sourcePath);
				image.SetBinding(Image.SourceProperty, sourceBinding);
			}

			if (!string.IsNullOrEmpty(toolTipPath))
			{
				Binding toolTipBinding = new Binding(toolTipPath);
				image.SetBinding(FrameworkElement.ToolTipProperty, toolTipBinding);
			}


			return image;
		}

		/// <summary>
		/// The item events live in private delegates and are exposed only through these add and
		/// remove methods.
		/// </summary>
		public void AddItemReleasedHandler(ObjectEventHandler handler)
		{
			itemReleased += handler;
		}

		public void RemoveItemReleasedHandler(ObjectEventHandler handler)
		{
			itemReleased -= handler;
		}

		public void AddItemCheckedHandler(ObjectEventHandler handler)
		{
			itemChecked += handler;
		}

		public void RemoveItemCheckedHandler(ObjectEventHandler handler)
		{
			itemChecked -= handler;
		}

		public void AddDragMovedHandler(MouseEventHandler handler)
		{
			dragMoved += handler;
		}

		public void RemoveDragMovedHandler(MouseEventHandler handler)
		{
			dragMoved -= handler;
		}

		public void AddContextMenuOpeningHandler(ContextMenuEventHandler handler)
		{
			contextMenuOpening += handler;
		}

		public void RemoveContextMenuOpeningHandler(ContextMenuEventHandler handler)
		{
			contextMenuOpening -= handler;
		}

		private void RaiseItemDoubleClicked(ObjectEventArgs e)
		{
			// The null-conditional call makes raising with no subscribers a no-op.
			ItemDoubleClicked?.Invoke(this, e);
		}

		private void RaiseItemReleased(ObjectEventArgs e)
		{
			itemReleased?.Invoke(this, e);
		}

		private void RaiseItemChecked(ObjectEventArgs e)
		{
			itemChecked?.Invoke(this, e);
		}

		private void RaiseDragMoved(MouseEventArgs e)
		{
			dragMoved?.Invoke(this, e);
		}

		private void RaiseContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			contextMenuOpening?.Invoke(sender, e);
		}
	}
}
