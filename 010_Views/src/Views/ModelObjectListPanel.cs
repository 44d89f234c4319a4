/*
 * Lists every model object of the default application service in a two-column grid, sorted by
 * name, and turns clicks into workspace navigation. Refresh rebuilds the grid from scratch: an
 * optional marker image goes in the first column, a clickable item in the second, and an extra row
 * holds the note when there is one. An empty model gets a single message row across both columns.
 * Once SubscribeLoaded has been called, loading the panel focuses the first table button.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls;
namespace Views
{
	internal sealed class ModelObjectListPanel : UserControl
	{
		private Grid itemsGrid;
		public ModelObjectListPanel()
		{
			DockPanel dockPanel = new DockPanel()
			{
				 LastChildFill = true,
				 Focusable = false
			};
			this.Content = dockPanel;
			itemsGrid = new Grid()
			{
				 Margin = new Thickness(10, 10, 10, 0)
			};
			// The first column sizes to the result-table marker image and the second takes the
			// remaining width for the items.
			WpfUtil.AddGridColumns(itemsGrid, new GridLength[]{GridLength.Auto, new GridLength(1, GridUnitType.Star)});
			AutoScrollViewer scrollViewer = ControlFactory.CreateScrollViewer(itemsGrid, true, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
			dockPanel.Children.Add(scrollViewer);
		}
		public void Refresh()
		{
			itemsGrid.Children.Clear();
			// Children and row definitions are cleared together, so rows from an earlier refresh
			// do not stay behind as empty space.
			itemsGrid.RowDefinitions.Clear();
			if (AppServices.GetDefault().ModelObjects.Any())
			{
				foreach (var modelObject in AppServices.GetDefault().ModelObjects.OrderBy(item =>
				{
					   return item.Name;
				}))
				{
					itemsGrid.RowDefinitions.Add(new RowDefinition()
					{
						 Height = GridLength.Auto
					});
					// Only tables that the service reports as result tables get the marker image,
					// placed in the row just added.
					if (modelObject is Table && AppServices.GetDefault().IsResultTable((Table)modelObject))
					{
						WpfUtil.AddToGrid(new Image()
						{
							 Source = AppServices.GetImage(ResourceStrings.Lookup(1419654650)),
							 Stretch = Stretch.None,
							 HorizontalAlignment = HorizontalAlignment.Center,
							 VerticalAlignment = VerticalAlignment.Center,
							 Margin = new Thickness(0, 2, 5, 0),
							 ToolTip = ResourceStrings.Lookup(1419654535)
						}, itemsGrid, 0, itemsGrid.RowDefinitions.Count - 1, 1, 1);
					}
					IconTextItem item = new IconTextItem()
					{
						 LabelText = modelObject.Name,
						 ToolTip = modelObject.Name,
						 Image = ActionImages.GetActionImage(modelObject.SourceAction),
						 IconWidth = 24,
						 IconHeight = 24,
						 Margin = new Thickness(0, 3, 0, 0),
						 Padding = new Thickness(5),
						 Height = 39,
						 Tag = modelObject
					};
					item.Click += OnItemClick;
					WpfUtil.AddToGrid(item, itemsGrid, 1, itemsGrid.RowDefinitions.Count - 1, 1, 1);
					if (!(string.IsNullOrEmpty(modelObject.Note)))
					{
						// A note takes its own row below its item, so objects with notes take two
						// rows and others take one.
						itemsGrid.RowDefinitions.Add(new RowDefinition()
						{
							 Height = GridLength.Auto
						});
						WpfUtil.AddToGrid(new NoteTextBlock()
						{
							 Note = modelObject.Note,
							 Margin = new Thickness(39, 3, 0, 0)
						}, itemsGrid, 1, itemsGrid.RowDefinitions.Count - 1, 1, 1);
					}
				}
			}
			else
			{
				itemsGrid.RowDefinitions.Add(new RowDefinition()
				{
					 Height = GridLength.Auto
				});
				// The message spans both columns, since no image column is needed when there are
				// no objects.
				WpfUtil.AddToGrid(new TextBlock()
				{
					 Margin = new Thickness(10, 10, 10, 5),
					 Text = ResourceStrings.Lookup(1419654556),
					 TextWrapping = TextWrapping.Wrap
				}, itemsGrid, 0, itemsGrid.RowDefinitions.Count - 1, 2, 1);
			}
		}
		public void SubscribeLoaded()
		{
			this.Loaded += OnLoaded;
		}
		/// <summary>
		/// Picks buttons by a Table tag, so items for other model objects are left out.
		/// </summary>
		private List<Button> GetTableButtons()
		{
			return itemsGrid.Children.OfType<Button>().Where(button =>
			{
				   return button.Tag is Table;
			}).ToList();
		}
		private void OnItemClick(object sender, RoutedEventArgs e)
		{
			ModelObject modelObject = (ModelObject)(((Button)sender).Tag);
			WorkspaceObjectControl control = AppServices.GetWorkspace().FindObjectControl(modelObject);
			// A click on an unselected object only selects it; a click on the selected one focuses
			// the open details view or, if none is open, shows it.
			if (AppServices.GetWorkspace().GetSelectedControl() != control)
			{
				AppServices.GetWorkspace().SelectControl(control);
				return;
			}
			if (AppServices.GetWorkspace().GetDetailsView() != null)
			{
				AppServices.GetCommands().FocusDetailsView();
				return;
			}
			AppServices.GetCommands().ShowDetailsView(true);
		}
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			var buttons = GetTableButtons();
			// Focuses the first table button in grid order, which is name order, and does nothing
			// if there are no table buttons.
			if (CollectionChecks.HasItems(buttons))
			{
				buttons.First().Focus();
			}
		}
	}
}
