using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#pragma warning disable 1591

namespace Editors
{
    /// <summary>
    /// ReportChooserDialog
    /// </summary>
    internal sealed partial class ReportChooserDialog : DialogWindow, 
        System.Windows.Markup.IComponentConnector
    {
        internal Grid ChoiceGrid;

        private bool _contentLoaded;

        private List<ReportChoice> choices = new List<ReportChoice>();

        private string chosenName = string.Empty;

        public ReportChooserDialog()
        {
            this.InitializeComponent();
        }

        public List<ReportChoice> GetChoices()
        {
            return this.choices;
        }

        public void SetChoices(List<ReportChoice> choices)
        {
            this.choices = choices;
        }

        public string GetChosenName()
        {
            return this.chosenName;
        }

        public void SetChosenName(string name)
        {
            this.chosenName = name;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.BuildButtons();
        }

        private void BuildButtons()
        {
            this.ChoiceGrid.Children.Clear();
            this.ChoiceGrid.RowDefinitions.Clear();
            foreach (ReportChoice choice in this.GetChoices())
            {
                this.ChoiceGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                SpaceSelectButton button = new SpaceSelectButton
                {
                    Width = 300d,
                    Height = 35d,
                    Caption = choice.GetDescription(),
                    Image = choice.Image,
                    ImageWidth = 24d,
                    ImageHeight = 24d,
                    Margin = new Thickness(0d),
                    Padding = new Thickness(3d),
                    Tag = choice.Name,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                button.Click += new RoutedEventHandler(this.OnChoiceClick);
                Morph.CSContracts.Util.WpfUtil.AddToGrid(button, this.ChoiceGrid, 0, this.ChoiceGrid.RowDefinitions.Count - 1, 1, 1);
            }
        }

        private void OnChoiceClick(object sender, RoutedEventArgs e)
        {
            SpaceSelectButton button = (SpaceSelectButton)sender;
            this.SetChosenName(button.Tag.ToString());
            this.DialogResult = true;
        }

        public static string Choose(List<ReportChoice> choices, Window owner)
        {
            ReportChooserDialog dialog = new ReportChooserDialog();
            dialog.SetChoices(choices);
            dialog.Owner = owner;
            if (dialog.ShowDialog().Value)
            {
                return dialog.GetChosenName();
            }
            return string.Empty;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.Get(-272420016), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            if (connectionId == 1)
            {
                this.ChoiceGrid = ((Grid)(target));
                return;
            }
            this._contentLoaded = true;
        }

        public sealed partial class ReportChoice
        {
            private string name;

            private ImageSource image;

            private string description;

            public ReportChoice(string name, ImageSource image, string description)
            {
                this.Name = name;
                this.Image = image;
                this.SetDescription(description);
            }

            public string Name
            {
                get { return this.name; }
                set { this.name = value; }
            }

            public ImageSource Image
            {
                get { return this.image; }
                set { this.image = value; }
            }
        }
    }
}

#pragma warning restore 1591
