/*
 * Lists the current project's model objects as a scrolling grid of buttons sorted by name. Result
 * tables get a marker icon in the first column, and an object with a note gets a note row under
 * its button. RefreshObjects rebuilds the grid from the project on every call and shows an
 * explanatory text when the project has no model objects. A button click makes that object's
 * viewer active, or closes the active dialog when it already is active. Once the control is
 * loaded, HookLoaded focuses the first table button.
 */
namespace Views {
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;

    internal sealed class ModelObjectListPanel : UserControl {
        private Grid stack;

        public ModelObjectListPanel() {
            var panel = new DockPanel { LastChildFill = true, Focusable = false };
            this.Content = panel;

            this.stack = new Grid { Margin = new Thickness(10, 10, 10, 0) };
            // Column 0 holds the result-table marker; column 1 holds the buttons and notes.
            WpfUtil.AddGridColumns(this.stack, GridLength.Auto, new GridLength(1, GridUnitType.Star));

            var scroll = new ScrollContainer {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                CanContentScroll = true,
                Focusable = false,
                Content = this.stack
            };
            panel.Children.Add(scroll);
        }

        public void RefreshObjects() {
            this.stack.Children.Clear();
            this.stack.RowDefinitions.Clear();

            if (AppContext.GetProject().ModelObjects.Any()) {
                foreach (var item in AppContext.GetProject().ModelObjects.OrderBy(e => e.Name)) {
                    this.stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    // The marker is added only for tables that the project reports as result
                    // tables; other rows leave column 0 empty.
                    if (item is Table && AppContext.GetProject().IsResultTable(item as Table))
                        WpfUtil.AddToGrid(
                            new Image {
                                Source = AppContext.GetImage("Part.png"),
                                Stretch = System.Windows.Media.Stretch.None,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                                Margin = new Thickness(0, 2, 5, 0),
                                ToolTip = Strings.ModelObjectPartTip
                            },
                            this.stack, 0, this.stack.RowDefinitions.Count - 1);

                    var b = new ActionButton {
                        Text = item.Name,
                        ToolTip = item.Name,
                        Image = ActionIconResolver.CreateIcon(item.SourceTransformation),
                        ImageWidth = 24,
                        ImageHeight = 24,
                        Margin = new Thickness(0, 3, 0, 0),
                        Padding = new Thickness(5),
                        Height = 39,
                        Tag = item
                    };

                    // Each button's handler reads its model object back from the sender's Tag
                    // instead of capturing the loop variable.
                    b.Click += (s, e) => {
                        var ds = (ModelObject)((Button)s).Tag;

                        // The reference comparison matches only when CreateDataObjectControl
                        // returns the same instance that is already active. In that case an open
                        // dialog is closed through CloseActiveDialog; otherwise
                        // CloseActiveDialogNoSave(true) is called.
                        WorkspaceObjectControl viewer = AppContext.GetDataController().CreateDataObjectControl(ds);
                        if (!ReferenceEquals(AppContext.GetDataController().GetActiveDataObject(), viewer))
                            AppContext.GetDataController().SetActiveDataObjectViewer(viewer);
                        else if (AppContext.GetDataController().GetActiveDialog() != null)
                            AppContext.GetDialogManager().CloseActiveDialog();
                        else
                            AppContext.GetDialogManager().CloseActiveDialogNoSave(true);
                    };

                    WpfUtil.AddToGrid(b, this.stack, 1, this.stack.RowDefinitions.Count - 1);

                    // A note takes an extra row under its button, indented 39 pixels in column 1.
                    // For object A with a note and object B without one, the rows are A's button,
                    // A's note, then B's button.
                    if (!string.IsNullOrEmpty(item.Note)) {
                        this.stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                        WpfUtil.AddToGrid(
                            new ParameterNoteControl {
                                Note = item.Note,
                                Margin = new Thickness(39, 3, 0, 0)
                            },
                            this.stack, 1, this.stack.RowDefinitions.Count - 1);
                    }
                }
            }
            else {
                this.stack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The empty-project text starts in column 0 and spans both columns.
                WpfUtil.AddToGrid(
                    new TextBlock {
                        Margin = new Thickness(10, 10, 10, 5),
                        Text = "You can store intermediary data in a Workspace Model to see data as it enters and exits Norvatec workflows.",
                        TextWrapping = TextWrapping.Wrap
                    },
                    this.stack, 0, this.stack.RowDefinitions.Count - 1, 2);
            }
        }

        public void HookLoaded() {
            this.Loaded += (s, e) => {
                var children = this.GetButtonChildren();
                if (CollectionChecks.HasItems(children)) {
                    children.First().Focus();
                }
            };
        }

        /// <summary>
        /// Only buttons tagged with a Table are returned, so focus skips buttons for other kinds of
        /// model object, and nothing is focused when there is no table.
        /// </summary>
        private List<Button> GetButtonChildren() => this.stack.Children.OfType<Button>().Where(e => e.Tag is Table).ToList();
    }
}
