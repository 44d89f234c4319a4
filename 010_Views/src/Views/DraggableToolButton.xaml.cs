/*
 * Renders a draggable tool button with an image, title and optional description, and drives a
 * hover highlight through the mouse lifecycle. Enter shows the highlight in normal style, and down
 * and up switch it to active and reset. Leave hides it only when the left button is not held, so
 * it stays visible while a drag leaves the button. During a drag OnGiveFeedback forces the global
 * dragging cursor. The enabled state dims the image and recolors title and description together,
 * and the public properties read and write the named child elements directly.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph;
using Morph.Wpf.Common.Converters;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for DraggableToolButton.xaml
    /// </summary>
    internal sealed class DraggableToolButton : DragInitiatingButton, global::System.Windows.Markup.IComponentConnector
    {
        internal Grid layoutGrid;

        /// <summary>
        /// Visible only while hovered, or after leaving with the left button still held.
        /// </summary>
        internal HoverHighlight hoverHighlight;

        internal global::System.Windows.Controls.Image imageControl;

        internal TextBlock titleText;

        internal TextBlock descriptionText;

        public DraggableToolButton()
        {
            InitializeComponent();
        }

        protected override void OnMouseEnter(MouseEventArgs b)
        {
            // Style is applied before the highlight is made visible, so it never appears with a
            // stale style.
            hoverHighlight.ApplyNormalStyle();
            WpfUtil.SetVisibility(visible: true, new UIElement[1]
            {
              hoverHighlight
            });
            base.OnMouseEnter(b);
        }

        protected override void OnMouseLeave(MouseEventArgs b)
        {
            hoverHighlight.ApplyReleasedStyle();
            // A pressed left button on leave means a drag may be under way, so the highlight stays
            // shown in released style.
            if (b.LeftButton != MouseButtonState.Pressed)
            {
                WpfUtil.SetVisibility(visible: false, new UIElement[1]
                {
                  hoverHighlight
                });
            }

            base.OnMouseLeave(b);
        }

        protected override void OnMouseDown(MouseButtonEventArgs b)
        {
            hoverHighlight.ApplyActiveStyle();
            base.OnMouseDown(b);
        }

        protected override void OnMouseUp(MouseButtonEventArgs b)
        {
            hoverHighlight.ResetStyle();
            base.OnMouseUp(b);
        }

        protected override void OnGiveFeedback(GiveFeedbackEventArgs b)
        {
            // Sets the dragging cursor on every feedback event, and marking it handled without
            // calling the base keeps the default drag cursors from replacing it.
            Mouse.SetCursor(Global.DraggingCursor);
            b.Handled = true;
        }

        public void ResetDragCursor()
        {
            hoverHighlight.ApplyGrayIcon();
            // Clears Mouse.OverrideCursor; OnGiveFeedback uses SetCursor instead, which sets the
            // cursor without an override.
            Mouse.OverrideCursor = null;
        }

        private void OnIsEnabledChanged(object b, DependencyPropertyChangedEventArgs d)
        {
            // Disabled means 30 % image opacity; the description brush is copied from the title,
            // so both share the enabled or disabled foreground.
            imageControl.Opacity = (IsEnabled ? 1.0 : 0.3);
            titleText.Foreground = (IsEnabled ? EllipsisTextBlock.GetEnabledForeground() : EllipsisTextBlock.GetDisabledForeground());
            SetDescriptionBrush(titleText.Foreground);
        }

        /// <summary>
        /// Declared with new, so it hides the base member and only works through a reference typed
        /// as DraggableToolButton.
        /// </summary>
        public new ImageSource Image
        {
            get
            {
                return imageControl.Source;
            }
            set
            {
                imageControl.Source = value;
            }
        }

        /// <summary>
        /// Also hides a base member with new and stores the text in titleText.
        /// </summary>
        public new string Title
        {
            get
            {
                return titleText.Text;
            }
            set
            {
                titleText.Text = value;
            }
        }

        public string Description
        {
            get
            {
                return descriptionText.Text;
            }
            set
            {
                descriptionText.Text = value;
            }
        }

        public Brush GetDescriptionBrush()
        {
            return descriptionText.Foreground;
        }

        public void SetDescriptionBrush(Brush b)
        {
            descriptionText.Foreground = b;
        }

        public bool IsDescriptionVisible()
        {
            return descriptionText.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Toggles only the description element's visibility, using the same call as
        /// ApplyDescriptionVisibility.
        /// </summary>
        public void SetDescriptionVisible(bool b)
        {
            WpfUtil.SetVisibility(b, new UIElement[1]
            {
                descriptionText
            });
        }

        public void ApplyDescriptionVisibility(bool b)
        {
            WpfUtil.SetVisibility(b, new UIElement[1]
            {
                descriptionText
            });
        }

        private void OnDragMouseMove(object b, MouseEventArgs d)
        {
            // Forwards the mouse move to the base drag logic through RaiseDragMoved.
            RaiseDragMoved(d);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (!_contentLoaded)
            {
                _contentLoaded = true;
                System.Uri resourceLocator = new System.Uri(ResourceStrings.ResolveString(548421887), System.UriKind.Relative);
                global::System.Windows.Application.LoadComponent(this, resourceLocator);
            }
        }

        [DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal global::System.Delegate CreateEventHandler(global::System.Type delegateType, string handler)
        {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids map to the named XAML elements; an unknown id only marks the content as loaded.
            switch (connectionId)
            {
                case 1:
                    this.layoutGrid = ((global::System.Windows.Controls.Grid)(target));
                    return;
                case 2:
                    this.hoverHighlight = ((HoverHighlight)(target));
                    return;
                case 3:
                    this.imageControl = ((global::System.Windows.Controls.Image)(target));
                    return;
                case 4:
                    this.titleText = ((global::System.Windows.Controls.TextBlock)(target));
                    return;
                case 5:
                    this.descriptionText = ((global::System.Windows.Controls.TextBlock)(target));
                    return;
            }
            this._contentLoaded = true;
        }

        private bool _contentLoaded;
    }
}
