using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Controls;

namespace Editors
{
    internal sealed class ActionTile : ControlBase, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.Grid RootGrid;

        internal System.Windows.Controls.Image IconImage;

        internal System.Windows.Controls.Image BadgeImage;

        internal System.Windows.Controls.Grid TextPanel;

        internal System.Windows.Controls.TextBlock TitleText;

        internal System.Windows.Controls.Image FavoriteImage;

        internal ColumnMessageBlock HelpButton;

        internal System.Windows.Controls.TextBlock DescriptionText;

        private bool contentLoaded;

        public static readonly DependencyProperty IsContextMenuOpenProperty = DependencyProperty.Register(LocalizedStrings.mal(977533636), typeof(bool), typeof(ActionTile), new UIPropertyMetadata(false));

        public string GetHelpTopic()
        {
            return helpTopic;
        }

        private string helpTopic = String.Empty;

        public void SetHelpTopic(string d)
        {
            helpTopic = d;
        }

        public ActionTile()
        {
            InitializeComponent();
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs d)
        {
            IsContextMenuOpen = true;
            base.OnContextMenuOpening(d);
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs d)
        {
            IsContextMenuOpen = false;
            base.OnContextMenuClosing(d);
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs d)
        {
            WpfUtil.SetVisibility(true, HelpButton);
            base.OnMouseEnter(d);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs d)
        {
            WpfUtil.SetVisibility(false, HelpButton);
            if (HelpButton.IsFocused || HelpButton.IsKeyboardFocusWithin)
            {
                System.Windows.Input.Keyboard.ClearFocus();
            }
            base.OnMouseLeave(d);
        }

        private void OnIsEnabledChanged(object d, DependencyPropertyChangedEventArgs e)
        {
            IconImage.Opacity = IsEnabled ? 1 : 0.3;
            FavoriteImage.Opacity = IconImage.Opacity;
            TitleText.Foreground = IsEnabled ? (System.Windows.Media.Brush)FindResource(LocalizedStrings.mal(977533588)) : (System.Windows.Media.Brush)FindResource(LocalizedStrings.mal(977533628));
            DescriptionText.Foreground = TitleText.Foreground;
        }

        private void OnHelpClick(object d, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(GetHelpTopic()))
            {
                Morph.Global.OpenActionHelp(GetHelpTopic());
            }
            e.Handled = true;
        }

        public ImageSource Image
        {
            get { return IconImage.Source; }
            set { IconImage.Source = value; }
        }

        public String Title
        {
            get { return TitleText.Text; }
            set { TitleText.Text = value; }
        }

        public String Description
        {
            get { return DescriptionText.Text; }
            set { DescriptionText.Text = value; }
        }

        public bool IsDescriptionVisible()
        {
            return DescriptionText.Visibility == Visibility.Visible;
        }

        public void SetDescriptionVisible(bool d)
        {
            WpfUtil.SetVisibility(d, DescriptionText);
            TextPanel.Margin = d ? new Thickness(10, 5, 0, 0) : new Thickness(10, 5, 0, 5);
        }

        public bool IsFavorite
        {
            get { return FavoriteImage.Visibility == Visibility.Visible; }
            set { WpfUtil.SetVisibility(value, FavoriteImage); }
        }

        public bool IsBadgeVisible()
        {
            return BadgeImage.Visibility == Visibility.Visible;
        }

        public void SetBadgeVisible(bool d)
        {
            WpfUtil.SetVisibility(d, BadgeImage);
        }

        public bool IsContextMenuOpen
        {
            get { return (bool)GetValue(IsContextMenuOpenProperty); }
            set { SetValue(IsContextMenuOpenProperty, value); }
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(LocalizedStrings.mal(977533581), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                this.RootGrid = ((System.Windows.Controls.Grid)(target));
                return;
            case 2:
                this.IconImage = ((System.Windows.Controls.Image)(target));
                return;
            case 3:
                this.BadgeImage = ((System.Windows.Controls.Image)(target));
                return;
            case 4:
                this.TextPanel = ((System.Windows.Controls.Grid)(target));
                return;
            case 5:
                this.TitleText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 6:
                this.FavoriteImage = ((System.Windows.Controls.Image)(target));
                return;
            case 7:
                this.HelpButton = ((ColumnMessageBlock)(target));
                return;
            case 8:
                this.DescriptionText = ((System.Windows.Controls.TextBlock)(target));
                return;
            }
            this.contentLoaded = true;
        }
    }
}
