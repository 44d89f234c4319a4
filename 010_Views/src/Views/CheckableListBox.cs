/*
 * A ListBox that builds its item template in code from binding paths, showing an optional
 * check-box, an optional image and a text block for each item. It turns item-level mouse,
 * check-box and context-menu events into its own events. The constructor applies resource styles
 * and attaches per-item handlers through EventSetters on the item container style. Configure then
 * stores the paths and builds ItemTemplate, so it must run before items render with these parts. A
 * left press on an item records a start point, a later move raises DragMoved once, and mouse-up
 * clears the point; subscribers are kept in delegate fields updated by compare-and-swap loops.
 */
using System.Windows;
using Morph.CSContracts;
using Morph.Wpf.Common;

namespace Views
{
    /// <summary>
    /// Events raised from an item carry the item's Content or data item rather than its container,
    /// except context-menu opening, which passes the container as sender.
    /// </summary>
    class CheckableListBox : System.Windows.Controls.ListBox
    {
        #region Member Variables

        
        /// <summary>
        /// Binding path for each item's main text; the constructor sets it to an empty string,
        /// which leaves the text unbound. The next four paths follow the same empty-means-unbound
        /// rule and are read only when BuildItemVisualTree runs.
        /// </summary>
        protected string PrimaryTextPath;
        /// <summary>
        /// Bound to each check-box's IsChecked, and read only when showCheckBoxes is true.
        /// </summary>
        protected string CheckBoxPath;
        /// <summary>
        /// Becomes the tool-tip binding of the text block, but only in the stack-panel layout; the
        /// text-only layout ignores it.
        /// </summary>
        protected string SecondaryTextPath;
        /// <summary>
        /// A non-empty value adds the image column and switches to the stack-panel layout even when
        /// check-boxes are off.
        /// </summary>
        protected string ImagePath;
        protected string ImageTooltipPath;
        
        /// <summary>
        /// Border part looked up in OnApplyTemplate. It stays null when the template has no
        /// PART_ContentBorder, and every border accessor then does nothing or returns a default.
        /// </summary>
        private System.Windows.Controls.Border contentBorder;

        /// <summary>
        /// Position relative to this list where the left button went down on an item. Null means no
        /// drag is pending, so moves without a fresh press raise nothing.
        /// </summary>
        private System.Nullable<System.Windows.Point> dragStartPoint;

        /// <summary>
        /// Set only by Configure and false by default, so the template holds no check-box until
        /// Configure asks for one.
        /// </summary>
        private bool showCheckBoxes;

        /// <summary>
        /// Delegate lists behind the public events. Each is read once per raise and replaced whole
        /// by the add and remove loops.
        /// </summary>
        private Morph.CSContracts.ObjectEventHandler
            itemDoubleClicked;

        private Morph.CSContracts.ObjectEventHandler
            itemMouseUp;

        private Morph.CSContracts.ObjectEventHandler
            itemCheckChanged;

        private System.Windows.Input.MouseEventHandler
            dragMoved;

        private System.Windows.Controls.ContextMenuEventHandler
            itemContextMenuOpening;


        #endregion Member Variables


        #region Construction


        /// <summary>
        /// Order matters here. The styles are set before ApplyTemplate so a template exists to
        /// apply, and ApplyTemplate runs before SetBorderBrush so contentBorder has already been
        /// looked up.
        /// </summary>
        public CheckableListBox()
            : base()
        {
            // Set some default column names
            PrimaryTextPath = string.Empty;
            CheckBoxPath = string.Empty;
            SecondaryTextPath = string.Empty;
            ImagePath = string.Empty;
            ImageTooltipPath = string.Empty;


            // Inject style from resource file
            Style = (System.Windows.Style)FindResource("ListBoxSystemItemsStyle");
            // A new Style based on FileListBoxStyle takes the EventSetters below. A style becomes
            // sealed once it is in use, so this one is filled before any item container uses it.
            ItemContainerStyle = new System.Windows.Style(typeof(System.Windows.Controls.ListBoxItem),
                                                          (System.Windows.Style)FindResource("FileListBoxStyle"));


            // Add double-click handler
            ItemContainerStyle.Setters.Add(new System.Windows.EventSetter
                                           (MouseDoubleClickEvent,
                                            new System.Windows.Input.MouseButtonEventHandler(
                                                         (b, d) =>
                                                             {
                                                                 // b is the ListBoxItem that raised the event, and
                                                                 // its Content is the data item passed to
                                                                 // subscribers.
                                                                 RaiseItemDoubleClicked(new Morph.CSContracts.ObjectEventArgs(
                                                                    ((System.Windows.Controls.ListBoxItem)b).Content));
                                                                 // Marking it handled stops the double-click from
                                                                 // bubbling further up from the item.
                                                                 d.Handled = true;
                                                             }
                                                         )
                                            )
            );

            // Add mouse-down handler (so we can drag-and-drop down the track)
            ItemContainerStyle.Setters.Add(new System.Windows.EventSetter
                                           (PreviewMouseDownEvent,
                                            new System.Windows.Input.MouseButtonEventHandler(
                                                         OnItemPreviewMouseDown))
            );

            // Add mouse-move handler (so we can drag-and-drop more down the track)
            ItemContainerStyle.Setters.Add(new System.Windows.EventSetter
                                           (PreviewMouseMoveEvent,
                                            new System.Windows.Input.MouseEventHandler(
                                                         OnItemPreviewMouseMove))
            );

            // Add mouse-up handler (so we can drag-and-drop no more down the track)
            ItemContainerStyle.Setters.Add(new System.Windows.EventSetter
                                           (PreviewMouseUpEvent,
                                            new System.Windows.Input.MouseButtonEventHandler(
                                                         OnItemPreviewMouseUp))
            );

            // Add context-menu-opening handler
            ItemContainerStyle.Setters.Add(new System.Windows.EventSetter
                                           (ContextMenuOpeningEvent,
                                            new System.Windows.Controls.ContextMenuEventHandler(
                                                         OnItemContextMenuOpening))
            );


            // Builds the template now so OnApplyTemplate can assign contentBorder before the brush
            // below is set.
            ApplyTemplate();


            // If the template has no border part, this call does nothing and the brush is not
            // applied later either.
            SetBorderBrush(
                (System.Windows.Media.Brush)FindResource("Global.DefaultBorderBrush"));
        }


        #endregion Construction


        /// <summary>
        /// Stores the paths and rebuilds ItemTemplate from them; calling it again replaces the
        /// template. Example: Configure(true, "Name", "Selected", "Path", "", "") gives a
        /// horizontal panel with a check-box bound to Selected and a text block bound to Name with
        /// tool-tip Path, and no image.
        /// </summary>
        public void Configure(
            bool showCheckBoxes, string primaryTextColumnName, string checkBoxColumnName, string secondaryTextColumnName, string imageColumnName, string imageToolTipColumnName)
        {
            // Set the column names for use in template creation
            this.showCheckBoxes = showCheckBoxes;
            PrimaryTextPath = primaryTextColumnName;
            CheckBoxPath = checkBoxColumnName;
            SecondaryTextPath = secondaryTextColumnName;
            ImagePath = imageColumnName;
            ImageTooltipPath = imageToolTipColumnName;


            // Create the ListBox's item template
            CreateItemTemplate();
        }


        #region Base-Class Overrides


        /// <summary>
        /// Runs whenever the template is applied, including from the constructor's ApplyTemplate
        /// call. The as cast leaves contentBorder null instead of throwing when the part is missing
        /// or is not a Border.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Assign controls
            contentBorder = GetTemplateChild("PART_ContentBorder") as System.Windows.Controls.Border;


            // Delegate normal functionality
            base.OnApplyTemplate();
        }


        #endregion Base-Class Overrides


        #region Implementation


        /// <summary>
        /// Wraps the tree from the overridable BuildItemVisualTree in a DataTemplate and sets it as
        /// ItemTemplate. The returned object is the template now in use.
        /// </summary>
        private System.Windows.DataTemplate CreateItemTemplate()
        {
            // Define the visual tree
            var visualTree = BuildItemVisualTree();


            // Create the template
            var template = new System.Windows.DataTemplate();
            
            
            // Assign the template
            template.VisualTree = visualTree;
            ItemTemplate = template;


            return template;
        }

        /// <summary>
        /// Does the same as the double-click lambda in the constructor: it reports the clicked
        /// item's Content and marks the event handled.
        /// </summary>
        private void OnItemDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            RaiseItemDoubleClicked(new Morph.CSContracts.ObjectEventArgs(
                ((System.Windows.Controls.ListBoxItem)sender).Content));
            e.Handled = true;
        }


        /// <summary>
        /// Selection comes first because ScrollIntoView is given SelectedItem, the item that the
        /// new index resolves to.
        /// </summary>
        public void SelectAndScrollTo(int index)
        {
            // Select the specified item in the list
            SelectedIndex = index;


            // Scroll the item into view
            ScrollIntoView(SelectedItem);
        }

        /// <summary>
        /// Toggles the selection state of each item in the listbox
        /// </summary>
        public void InvertSelection()
        {
            // Simply toggle the current state of each item
            if (ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // Reached only when generation status is ContainersGenerated, so a call made while
                // containers are still being generated does nothing.
                foreach (object item in Items)
                {
                    var listBoxItem = ItemContainerGenerator.ContainerFromItem(item) as System.Windows.Controls.ListBoxItem;
                    // ContainerFromItem gives null for an item that has no container, for example
                    // under a virtualizing panel, and such items are skipped rather than toggled.
                    if (listBoxItem != null)
                    {
                        // Each container flips on its own. With three items where only the second
                        // is selected, a multi-selection list ends with the first and third
                        // selected.
                        listBoxItem.IsSelected = !listBoxItem.IsSelected;
                    }
                }
            }
        }


        /// <summary>
        /// Returns null when nothing is selected; otherwise it returns the selected data item's
        /// ToString(), which is the type name unless the item overrides it.
        /// </summary>
        public string GetSelectedItemText()
        {
            return SelectedItem?.ToString();
        }
        
        
        /// <summary>
        /// Null when the template supplied no border part.
        /// </summary>
        public System.Windows.Media.Brush GetBorderBrush()
        {
            return contentBorder?.BorderBrush;
        }
        
        
        /// <summary>
        /// The value is dropped without notice when no border part exists.
        /// </summary>
        public void SetBorderBrush(System.Windows.Media.Brush value)
        {
            if (contentBorder != null)
            {
                contentBorder.BorderBrush = value;
            }
        }


        /// <summary>
        /// Forwards the ListBoxItem as sender, so subscribers can tell whose menu is opening; the
        /// other events pass this list instead.
        /// </summary>
        private void OnItemContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            RaiseItemContextMenuOpening(sender, e);
        }


        /// <summary>
        /// Selection and drag tracking apply only to single-selection lists. In any other mode the
        /// method returns at once, no start point is recorded, and DragMoved never fires.
        /// </summary>
        private void OnItemPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Ignore lists that allow more than one selection
            if (SelectionMode != System.Windows.Controls.SelectionMode.Single)
            {
                return;
            }


            // Select the clicked item
            var listBoxItem = sender as System.Windows.Controls.ListBoxItem;
            if (listBoxItem != null)
            {
                SelectedItem = listBoxItem;
                listBoxItem.IsSelected = true;
            }


            // Remember where a possible drag started
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // Only a left press arms a drag. A right or middle press leaves any earlier start
                // point unchanged until mouse-up clears it.
                dragStartPoint = e.GetPosition(this);
            }
        }


        /// <summary>
        /// A move raises DragMoved only while the left button is held, a start point exists, and
        /// the helper reports the pointer beyond the 3.0 by 3.0 thresholds passed to it; the
        /// positions of both points are taken relative to this list.
        /// </summary>
        private void OnItemPreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Report a drag once the mouse has moved far enough
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed &&
                dragStartPoint.HasValue &&
                WpfHelpers.IsDragBeyondThreshold(dragStartPoint.Value, e.GetPosition(this), 3.0, 3.0))
            {
                // Clearing the point before raising makes DragMoved fire once per press, because
                // later moves in the same press find no start point.
                dragStartPoint = null;
                RaiseDragMoved(e);
            }
        }


        private void OnItemPreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Ends any pending drag, whether or not one was raised, before reporting the item. The
            // cast relies on this handler being attached only through the item container style, so
            // the sender is always a ListBoxItem.
            dragStartPoint = null;
            RaiseItemMouseUp(new Morph.CSContracts.ObjectEventArgs(
                ((System.Windows.Controls.ListBoxItem)sender).Content));
        }


        /// <summary>
        /// Handles both Checked and Unchecked, so subscribers get the same event in either
        /// direction and must read the bound value to learn the new state.
        /// </summary>
        private void OnItemCheckBoxToggled(object sender, System.Windows.RoutedEventArgs e)
        {
            // Find the item that owns the check-box
            var listBoxItem = Morph.Wpf.Common.Utils.WpfUtil.FindParentByType<System.Windows.Controls.ListBoxItem>(
                (System.Windows.Controls.CheckBox)sender);
            // The check-box is created non-focusable, so focus is moved to its owning item
            // instead.
            listBoxItem.Focus();
            // Maps the container back to its data item, which is what subscribers receive.
            var item = ItemContainerGenerator.ItemFromContainer(listBoxItem);


            RaiseItemCheckChanged(new Morph.CSContracts.ObjectEventArgs(item));
        }


        #region Events


        /// <summary>
        /// The double-click event handler.
        /// </summary>
        public event Morph.CSContracts.ObjectEventHandler
            ItemDoubleClick
        {
            // Add without a lock: read the current list, combine the new handler into a fresh
            // list, and publish it with CompareExchange only if the field still holds what was
            // read. If another thread changed it meanwhile, tmp receives that newer list and the
            // loop retries, so no subscription is lost.
            add
            {
                Morph.CSContracts.ObjectEventHandler
                    tmp =
                        itemDoubleClicked;

                Morph.CSContracts.ObjectEventHandler
                    handler;
                do
                {
                    handler = tmp;
                    Morph.CSContracts.ObjectEventHandler
                        newValue = (Morph.CSContracts.ObjectEventHandler)System.Delegate.Combine(handler, value);
                    // CompareExchange returns the value it found in the field; when that equals
                    // handler, the swap took place and the loop ends.
                    tmp = System.Threading.Interlocked.CompareExchange(ref itemDoubleClicked, newValue, handler);
                } while (tmp != handler);
            }
            // Same retry loop as add. Removing a delegate that was never added leaves the list
            // unchanged, and removing the last one leaves the field null.
            remove
            {
                Morph.CSContracts.ObjectEventHandler
                    tmp =
                        itemDoubleClicked;

                Morph.CSContracts.ObjectEventHandler
                    handler;
                do
                {
                    handler = tmp;
                    Morph.CSContracts.ObjectEventHandler
                        newValue = (Morph.CSContracts.ObjectEventHandler)System.Delegate.Remove(handler, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref itemDoubleClicked, newValue, handler);
                } while (tmp != handler);
            }
        }


        /// <summary>
        /// Adds a mouse-up event handler.
        /// </summary>
        public void AddItemMouseUpHandler(Morph.CSContracts.ObjectEventHandler value)
        {
            // Mouse-up subscribers go through this pair of methods instead of an event, using the
            // same compare-and-swap loop as the event accessors.
            Morph.CSContracts.ObjectEventHandler
                tmp =
                    itemMouseUp;

            Morph.CSContracts.ObjectEventHandler
                handler;
            do
            {
                handler = tmp;
                Morph.CSContracts.ObjectEventHandler
                    newValue = (Morph.CSContracts.ObjectEventHandler)System.Delegate.Combine(handler, value);
                tmp = System.Threading.Interlocked.CompareExchange(ref itemMouseUp, newValue, handler);
            } while (tmp != handler);
        }


        /// <summary>
        /// Removes a mouse-up event handler.
        /// </summary>
        public void RemoveItemMouseUpHandler(Morph.CSContracts.ObjectEventHandler value)
        {
            // Mirrors the add method, using Delegate.Remove in the retry loop.
            Morph.CSContracts.ObjectEventHandler
                tmp =
                    itemMouseUp;

            Morph.CSContracts.ObjectEventHandler
                handler;
            do
            {
                handler = tmp;
                Morph.CSContracts.ObjectEventHandler
                    newValue = (Morph.CSContracts.ObjectEventHandler)System.Delegate.Remove(handler, value);
                tmp = System.Threading.Interlocked.CompareExchange(ref itemMouseUp, newValue, handler);
            } while (tmp != handler);
        }


        /// <summary>
        /// The check-changed event handler.
        /// </summary>
        public event Morph.CSContracts.ObjectEventHandler
            ItemCheckChanged
        {
            // Same compare-and-swap pattern as ItemDoubleClick, applied to itemCheckChanged.
            add
            {
                Morph.CSContracts.ObjectEventHandler
                    tmp =
                        itemCheckChanged;

                Morph.CSContracts.ObjectEventHandler
                    handler;
                do
                {
                    handler = tmp;
                    Morph.CSContracts.ObjectEventHandler
                        newValue = (Morph.CSContracts.ObjectEventHandler)System.Delegate.Combine(handler, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref itemCheckChanged, newValue, handler);
                } while (tmp != handler);
            }
            remove
            {
                Morph.CSContracts.ObjectEventHandler
                    tmp =
                        itemCheckChanged;

                Morph.CSContracts.ObjectEventHandler
                    handler;
                do
                {
                    handler = tmp;
                    Morph.CSContracts.ObjectEventHandler
                        newValue = (Morph.CSContracts.ObjectEventHandler)System.Delegate.Remove(handler, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref itemCheckChanged, newValue, handler);
                } while (tmp != handler);
            }
        }


        /// <summary>
        /// The drag-moved event handler.
        /// </summary>
        public event System.Windows.Input.MouseEventHandler
            DragMoved
        {
            // Same compare-and-swap pattern, on the dragMoved field.
            add
            {
                System.Windows.Input.MouseEventHandler
                    tmp =
                        dragMoved;

                System.Windows.Input.MouseEventHandler
                    handler;
                do
                {
                    handler = tmp;
                    System.Windows.Input.MouseEventHandler
                        newValue = (System.Windows.Input.MouseEventHandler)System.Delegate.Combine(handler, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref dragMoved, newValue, handler);
                } while (tmp != handler);
            }
            remove
            {
                System.Windows.Input.MouseEventHandler
                    tmp =
                        dragMoved;

                System.Windows.Input.MouseEventHandler
                    handler;
                do
                {
                    handler = tmp;
                    System.Windows.Input.MouseEventHandler
                        newValue = (System.Windows.Input.MouseEventHandler)System.Delegate.Remove(handler, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref dragMoved, newValue, handler);
                } while (tmp != handler);
            }
        }


        /// <summary>
        /// The context menu opening event handler.
        /// </summary>
        public event System.Windows.Controls.ContextMenuEventHandler
            ItemContextMenuOpening
        {
            // Same compare-and-swap pattern, on the itemContextMenuOpening field.
            add
            {
                System.Windows.Controls.ContextMenuEventHandler
                    tmp =
                        itemContextMenuOpening;

                System.Windows.Controls.ContextMenuEventHandler
                    handler;
                do
                {
                    handler = tmp;
                    System.Windows.Controls.ContextMenuEventHandler
                        newValue = (System.Windows.Controls.ContextMenuEventHandler)System.Delegate.Combine(handler, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref itemContextMenuOpening, newValue, handler);
                } while (tmp != handler);
            }
            remove
            {
                System.Windows.Controls.ContextMenuEventHandler
                    tmp =
                        itemContextMenuOpening;

                System.Windows.Controls.ContextMenuEventHandler
                    handler;
                do
                {
                    handler = tmp;
                    System.Windows.Controls.ContextMenuEventHandler
                        newValue = (System.Windows.Controls.ContextMenuEventHandler)System.Delegate.Remove(handler, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref itemContextMenuOpening, newValue, handler);
                } while (tmp != handler);
            }
        }


        #endregion Events


        #region Event Delegates


        /// <summary>
        /// The null-conditional reads the field once, so a handler removed on another thread
        /// between the check and the call cannot cause a null dereference. Derived lists can
        /// override these raisers to act before or instead of subscribers.
        /// </summary>
        protected virtual void RaiseItemDoubleClicked(Morph.CSContracts.ObjectEventArgs e)
        {
            itemDoubleClicked?.Invoke(this, e);
        }


        protected virtual void RaiseItemMouseUp(Morph.CSContracts.ObjectEventArgs e)
        {
            itemMouseUp?.Invoke(this, e);
        }


        protected virtual void RaiseItemCheckChanged(Morph.CSContracts.ObjectEventArgs e)
        {
            itemCheckChanged?.Invoke(this, e);
        }


        protected virtual void RaiseDragMoved(System.Windows.Input.MouseEventArgs e)
        {
            dragMoved?.Invoke(this, e);
        }


        /// <summary>
        /// Unlike the other raisers, this one passes on the sender it was given, which is the item
        /// container.
        /// </summary>
        protected virtual void RaiseItemContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            itemContextMenuOpening?.Invoke(sender, e);
        }


        #endregion Event Delegates


        /// <summary>
        /// If check-boxes or images are to be shown, returns a stack panel containing them
        /// followed by a text block. Otherwise, returns just a text block.
        /// </summary>
        protected virtual System.Windows.FrameworkElementFactory BuildItemVisualTree()
        {
            // Example: with no check-boxes and an empty ImagePath, the result is a lone text block
            // bound to PrimaryTextPath with no tool-tip. With check-boxes on and ImagePath set, it
            // is a horizontal panel holding a check-box, an image and a text block whose tool-tip
            // binds to SecondaryTextPath.
            var hasImages = !string.IsNullOrEmpty(ImagePath);
            
            // If we were asked to show check-boxes or images
            if (showCheckBoxes || hasImages)
            {
                // Create a grouping control
                var factory = CreateStackPanelFactory();


                // Add the checkbox control
                if (showCheckBoxes)
                {
                    // Children are appended in display order: check-box, then image, then text.
                    factory.AppendChild(CreateCheckBoxFactory(CheckBoxPath));
                }


                // Add the image control
                if (hasImages)
                {
                    factory.AppendChild(CreateImageFactory(ImagePath, ImageTooltipPath));
                }


                // Add the text control
                factory.AppendChild(CreateTextBlockFactory(PrimaryTextPath, SecondaryTextPath, false, 0));


                return factory;
            }
            else
            {
                // Create the text control
                return CreateTextBlockFactory(PrimaryTextPath, null, false, 0);
            }
        }


        /// <summary>
        /// Returns a new template for a stack panel.
        /// </summary>
        protected static System.Windows.FrameworkElementFactory CreateStackPanelFactory()
        {
            // Create the control
            var factory = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.StackPanel));
            
            
            // Lay the control's children out horizontally
            factory.SetValue(System.Windows.Controls.StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);


            return factory;
        }


        /// <summary>
        /// Returns a new template for a text block.
        /// </summary>
        protected static System.Windows.FrameworkElementFactory CreateTextBlockFactory(   
            string textBinding, string toolTipBinding, bool isBold, int padding)
        {
            // Create the text factory
            var factory = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.TextBlock));
            // Every item gets its own text block named PART_TextBlock inside its own template
            // instance.
            factory.SetValue(System.Windows.FrameworkElement.NameProperty, "PART_TextBlock");


            // Make optional changes
            if (isBold)
            {
                factory.SetValue(System.Windows.Controls.TextBlock.FontWeightProperty, System.Windows.FontWeights.Bold);
            }
            // Padding is applied evenly on all four sides; both calls in this class pass 0.
            factory.SetValue(System.Windows.Controls.TextBlock.PaddingProperty, new System.Windows.Thickness(padding));
            factory.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);


            // Bind the text
            if (!string.IsNullOrEmpty(textBinding))
            {
                // The path resolves against the item's DataContext, which is the data item.
                var textBinder = new System.Windows.Data.Binding(textBinding);
                factory.SetBinding(System.Windows.Controls.TextBlock.TextProperty, textBinder);
            }


            // Bind the tool-tip
            if (!string.IsNullOrEmpty(toolTipBinding))
            {
                var toolTipBinder = new System.Windows.Data.Binding(toolTipBinding);
                factory.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, toolTipBinder);
            }
            
            
            return factory;
        }


        /// <summary>
        /// Returns a new template for a check-box.
        /// </summary>
        protected System.Windows.FrameworkElementFactory CreateCheckBoxFactory(string binding)
        {
            // Create the check-box factory
            var factory = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.CheckBox));
            // Name given to the check-box in each generated item.
            factory.SetValue(System.Windows.FrameworkElement.NameProperty, "PART_CheckBox");


            // Make optional changes
            factory.SetValue(System.Windows.UIElement.FocusableProperty, false);
            factory.SetValue(System.Windows.FrameworkElement.MarginProperty, new System.Windows.Thickness(3));


            // The look comes from the CheckImageTemplate resource, looked up from this list. That
            // lookup makes this factory method belong to an instance, unlike the static ones, and
            // FindResource throws if the key is missing.
            factory.SetValue(System.Windows.Controls.Control.TemplateProperty,
                             (System.Windows.Controls.ControlTemplate)FindResource("CheckImageTemplate"));
            

            factory.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);


            // Bind to the value
            if (!string.IsNullOrEmpty(binding))
            {
                var binder = new System.Windows.Data.Binding(binding);
                // IsChecked binds two-way by default, so a click writes the new state back to the
                // item's property at CheckBoxPath.
                factory.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, binder);
            }


            // Handlers added to the factory are attached to every check-box it generates.
            factory.AddHandler(System.Windows.Controls.Primitives.ToggleButton.CheckedEvent,
                               new System.Windows.RoutedEventHandler(OnItemCheckBoxToggled));
            factory.AddHandler(System.Windows.Controls.Primitives.ToggleButton.UncheckedEvent,
                   new System.Windows.RoutedEventHandler(OnItemCheckBoxToggled));
            
            
            return factory;
        }


        /// <summary>
        /// Returns a new template for an image.
        /// </summary>
        protected static System.Windows.FrameworkElementFactory CreateImageFactory(   
            string imageBinding, string toolTipBinding)
        {
            // Create the image factory
            var factory = new System.Windows.FrameworkElementFactory(typeof(System.Windows.Controls.Image));
            // Name given to the image in each generated item.
            factory.SetValue(System.Windows.FrameworkElement.NameProperty, "PART_Image");


            // Make optional changes
            factory.SetValue(System.Windows.UIElement.FocusableProperty, false);
            factory.SetValue(System.Windows.FrameworkElement.MarginProperty, new System.Windows.Thickness(3));
            factory.SetValue(System.Windows.FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);


            // Bind the image
            if (!string.IsNullOrEmpty(imageBinding))
            {
                var imageBinder = new System.Windows.Data.Binding(imageBinding);
                // The path resolves against the item's data object, like the text binding.
                factory.SetBinding(System.Windows.Controls.Image.SourceProperty, imageBinder);
            }


            // Bind the tool-tip
            if (!string.IsNullOrEmpty(toolTipBinding))
            {
                var toolTipBinder = new System.Windows.Data.Binding(toolTipBinding);
                factory.SetBinding(System.Windows.FrameworkElement.ToolTipProperty, toolTipBinder);
            }
            
            
            return factory;
        }


        #endregion Implementation


        #region Properties


        /// <summary>
        /// Reads as zero thickness, and ignores writes, when no border part exists.
        /// </summary>
        public System.Windows.Thickness OuterBorderThickness
        {
            get
            {
                if (contentBorder == null)
                {
                    return new System.Windows.Thickness(0);
                }
                else
                {
                    return contentBorder.BorderThickness;
                }

            }
            set
            {
                if (contentBorder != null)
                {
                    contentBorder.BorderThickness = value;
                }
            }
        }


        /// <summary>
        /// Write-only: adds a ContextMenu setter to the item container style, so every item shares
        /// the same menu. A sealed style cannot take new setters, so it is first replaced with a
        /// new style based on it. Passing null adds a setter that sets ContextMenu to null.
        /// </summary>
        public System.Windows.Controls.ContextMenu ItemContextMenu
        {
            set
            {
                if (ItemContainerStyle.IsSealed)
                {
                    ItemContainerStyle = new System.Windows.Style(typeof(System.Windows.Controls.ListBoxItem),
                                                                  ItemContainerStyle);
                }
                if (value != null)
                {
                    ItemContainerStyle.Setters.Add(new System.Windows.Setter
                    (System.Windows.FrameworkElement.ContextMenuProperty,
                     value)
                    );
                }
                else
                {
                    ItemContainerStyle.Setters.Add(new System.Windows.Setter
                    (System.Windows.FrameworkElement.ContextMenuProperty,
                     null)
                    );
                }
            }
        }


        #endregion Properties
    }
}
