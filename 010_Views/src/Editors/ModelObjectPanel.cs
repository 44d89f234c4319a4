/*
 * Shows a group's model objects as rows, each with a check box and a button. The check box adds or
 * removes the object's report object from the group, and the button acts on it. SetModelGroup must
 * supply the group before RebuildRows runs, because RebuildRows reads it for every row. A row's
 * check box and button carry the same ReportObject in Tag, and the check box handlers use that
 * reference to find the matching button and change its IsEnabled after the okt() call. HookLoaded
 * makes the panel focus the first such button once it loads.
 */
using Morph.CSContracts;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Editors
{
    internal sealed class ModelObjectPanel : ActionEditorBase
    {
        private Grid grid;
        private Group _group;

        public ModelObjectPanel()
        {
            grid = new Grid() { Margin = new Thickness(10, 10, 10, 0) };
            // Column 0 is sized to content and holds the check boxes; column 1 takes the remaining
            // width and holds the buttons. RebuildRows adds the rows.
            WpfUtil.AddGridColumns(grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));
            ContentHost contentHost = ControlFactory.epd(grid, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
            Content = contentHost;
        }

        public Group GetModelGroup() { return _group; }

        public void SetModelGroup(Group group)
        {
            _group = group;
        }

        /// <summary>
        /// Rebuilds from scratch. Clearing both the children and the row definitions first keeps
        /// repeated calls from stacking old rows. For a group holding objects named B and A, row 0
        /// is the header, row 1 is A and row 2 is B.
        /// </summary>
        public override void RebuildRows()
        {
            grid.Children.Clear();
            grid.RowDefinitions.Clear();

            if (GetModelGroup().ModelObjects.Any())
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                WpfUtil.AddToGrid(new TextBlock
                {
                    Text = ResourceLookup.aus(167697490),
                    Margin = new Thickness(5),
                    HorizontalAlignment = HorizontalAlignment.Center
                }, grid, 0, 0, 1, 1);

                foreach (var modelObject in GetModelGroup().ModelObjects.OrderBy(e => e.Name))
                {
                    // An object counts as used when the group already holds a ReportModelObject
                    // wrapping this exact instance. That result sets both the check box state and
                    // whether the button can be clicked.
                    var isUsed = GetModelGroup().ReportObjects.Any(e => e is ReportModelObject m && m.ModelObject == modelObject);

                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var libraryButton = new CommitButton
                    {
                        Text = modelObject.Name,
                        ToolTip = modelObject.Name,
                        Image = GetImage(modelObject),
                        dje_zZJV5KHFDG7SVQDA_ejd = 24,
                        dje_zK5QKUVVFG45NDQZ_ejd = 24,
                        Margin = new Thickness(5, 2, 5, 2),
                        Padding = new Thickness(3),
                        Height = 35,
                        Tag = modelObject.ReportObject,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Center,
                        IsEnabled = isUsed
                    };

                    libraryButton.Click += ModelObject_Click;

                    // The row index is Count - 1 because this object's row definition was just
                    // appended.
                    WpfUtil.AddToGrid(libraryButton, grid, 1, grid.RowDefinitions.Count - 1, 1, 1);

                    var checkBox = new CheckBox
                    {
                        IsChecked = isUsed,
                        Template = (ControlTemplate)FindResource(ResourceLookup.aus(167736940)),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Tag = modelObject.ReportObject,
                        Margin = new Thickness(10, 0, 5, 0)
                    };

                    checkBox.Checked += ModelObjectCheckBox_Checked;
                    checkBox.Unchecked += ModelObjectCheckBox_Unchecked;

                    WpfUtil.AddToGrid(checkBox, grid, 0, grid.RowDefinitions.Count - 1, 1, 1);
                }
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // With no model objects, there is no header; one row holds a single control
                // spanning both columns.
                var button = ControlFactory.epa(GetEmptyText(), new Thickness(10, 10, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null);

                WpfUtil.AddToGrid(button, grid, 0, grid.RowDefinitions.Count - 1, 2, 1);
            }
        }

        /// <summary>
        /// Attaches the focus handler. Each call adds another subscription, so call it once.
        /// </summary>
        public void HookLoaded()
        {
            Loaded += OnModuleLayoutLoaded;
        }

        private List<Button> GetButtons()
        {
            // Filters on a ReportObject Tag, so the header TextBlock and anything untagged are
            // left out.
            return grid.Children.OfType<Button>().Where(e => e.Tag is ReportObject).ToList();
        }

        private Button GetButtonForLibraryObject(ReportObject libraryObject)
        {
            // Tag == compares object references, so only the button built for that same
            // ReportObject instance matches.
            return grid.Children.OfType<Button>().SingleOrDefault(e => e.Tag == libraryObject);
        }

        private void ModelObjectCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var libraryObject = (ReportObject)((CheckBox)sender).Tag;
            okt().myv(libraryObject, null, false);

            // The button in the same row shares the check box's Tag, so this enables that row's
            // button.
            var button = GetButtonForLibraryObject(libraryObject);
            button.IsEnabled = true;
        }

        private void ModelObjectCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var libraryObject = (ReportObject)((CheckBox)sender).Tag;
            okt().myy(libraryObject);

            // Disables the row's button so it matches the unchecked state.
            var button = GetButtonForLibraryObject(libraryObject);
            button.IsEnabled = false;
        }

        private void ModelObject_Click(object sender, RoutedEventArgs e)
        {
            var libraryObject = (ReportObject)((Button)sender).Tag;
            // When okt().mzb() is not this row's object, passes the object through myz().opw to
            // myz().opv. When it already is, calls okv().qgz instead.
            if (okt().mzb() != libraryObject)
            {
                okt().myz().opv(okt().myz().opw(libraryObject));
            }
            else
            {
                okv().qgz();
            }
        }

        private ImageSource GetImage(ModelObject modelObject)
        {
            // Compares the runtime type's simple name against two resource strings. Any other type
            // gets a null image.
            string typeName = modelObject.GetType().Name;
            if (typeName == ResourceLookup.aus(167745249))
            {
                return CommandContext.dwt(ResourceLookup.aus(167697484));
            }

            if (typeName == ResourceLookup.aus(167721272))
            {
                return CommandContext.dwt(ResourceLookup.aus(167697846));
            }

            return null;
        }

        private string GetEmptyText()
        {
            return ResourceLookup.aus(167697816);
        }

        private void OnModuleLayoutLoaded(object sender, RoutedEventArgs e)
        {
            var buttons = GetButtons();
            if (ListHelper.auh(buttons))
            {
                buttons.First().Focus();
            }
        }
    }
}
