namespace Editors
{
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Markup;

    internal sealed class ConnectionStatusPanel :
        UserControl,
        IComponentConnector
    {
        internal Border StatusBorder;

        internal Border MessageBorder;

        internal TextBlock MessageTitle;

        internal TextBlock MessageText;

        internal TextBox ValueBox;

        internal Grid DetailGrid;

        internal TextBox PrimaryValueBox;

        internal TextBox SecondaryValueBox;

        internal TextBlock InfoText;

        private bool contentLoaded;

        public ConnectionStatusPanel()
        {
            this.InitializeComponent();
            base.Loaded += new RoutedEventHandler(this.OnLoaded);
        }

        private void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            AppActions.alx();
        }

        public void UpdateView()
        {
            if (StartupService.aus() || StartupService.auu() || StartupService.aut())
            {
                WpfUtil.SetVisibility(false, new UIElement[]
                {
                    this.StatusBorder,
                    this.DetailGrid
                });
                WpfUtil.SetVisibility(true, new UIElement[]
                {
                    this.MessageBorder
                });
                this.MessageText.Text = ResourceStrings.ade(-272376785);
                this.MessageText.TextWrapping = TextWrapping.NoWrap;
                if (StartupService.aut())
                {
                    this.MessageTitle.Text = ResourceStrings.ade(-272376590);
                }
                else if (StartupService.auu())
                {
                    this.MessageTitle.Text = ResourceStrings.ade(-272376704);
                }
                else if (StartupService.aus())
                {
                    this.MessageTitle.Text = ResourceStrings.ade(-272383152);
                }

                WpfUtil.SetVisibility(true, new UIElement[]
                {
                    this.ValueBox
                });
                this.ValueBox.Text = StartupService.ilt();
                this.ValueBox.ToolTip = this.ValueBox.Text;
                return;
            }

            if (StartupService.aur())
            {
                WpfUtil.SetVisibility(false, new UIElement[]
                {
                    this.StatusBorder,
                    this.DetailGrid
                });
                WpfUtil.SetVisibility(true, new UIElement[]
                {
                    this.MessageBorder
                });
                this.MessageTitle.Text = ResourceStrings.ade(-272383130);
                WpfUtil.SetVisibility(false, new UIElement[]
                {
                    this.ValueBox
                });
                this.MessageText.Text = ResourceStrings.ade(-272383229);
                this.MessageText.TextWrapping = TextWrapping.Wrap;
                return;
            }

            if (StartupService.auw())
            {
                WpfUtil.SetVisibility(true, new UIElement[]
                {
                    this.StatusBorder
                });
                WpfUtil.SetVisibility(false, new UIElement[]
                {
                    this.MessageBorder,
                    this.DetailGrid
                });
                return;
            }

            WpfUtil.SetVisibility(true, new UIElement[]
            {
                this.DetailGrid
            });
            WpfUtil.SetVisibility(false, new UIElement[]
            {
                this.MessageBorder,
                this.StatusBorder
            });
            if (StartupService.auy())
            {
                this.InfoText.Text = ResourceStrings.ade(-272383040) + StartupService.ilo().ToShortDateString();
            }
            else if (StartupService.aux())
            {
                this.InfoText.Text = ResourceStrings.ade(-272383001) + StartupService.ilv();
            }

            this.PrimaryValueBox.Text = StartupService.ilm();
            this.PrimaryValueBox.ToolTip = this.PrimaryValueBox.Text;
            this.SecondaryValueBox.Text = StartupService.ilt();
            this.SecondaryValueBox.ToolTip = this.SecondaryValueBox.Text;
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this.contentLoaded)
            {
                return;
            }

            this.contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings.ade(-272383077), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.StatusBorder = (Border)target;
                    break;

                case 2:
                    ((Hyperlink)target).Click += new RoutedEventHandler(this.OnHyperlinkClick);
                    break;

                case 3:
                    this.MessageBorder = (Border)target;
                    break;

                case 4:
                    this.MessageTitle = (TextBlock)target;
                    break;

                case 5:
                    this.MessageText = (TextBlock)target;
                    break;

                case 6:
                    this.ValueBox = (TextBox)target;
                    break;

                case 7:
                    this.DetailGrid = (Grid)target;
                    break;

                case 8:
                    this.PrimaryValueBox = (TextBox)target;
                    break;

                case 9:
                    this.SecondaryValueBox = (TextBox)target;
                    break;

                case 10:
                    this.InfoText = (TextBlock)target;
                    break;

                default:
                    this.contentLoaded = true;
                    break;
            }
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.UpdateView();
        }
    }
}
