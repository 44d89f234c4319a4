namespace Editors
{
    using Morph.CSContracts.Configuration;
    using Morph.CSContracts.Util;
    using Morph.FSContracts;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    internal sealed class ColorGradientDialog : DialogWindowBase, IComponentConnector
    {
        private ColorGradient gradient;
        private decimal? minValue;
        private decimal? maxValue;
        internal ColorGradientEditor gradientEditor;
        internal Button closeButton;
        internal Button cancelButton;
        private bool contentLoaded;

        public ColorGradientDialog()
        {
            InitializeComponent();
            LoadWindowLocation();
        }

        public ColorGradient GetGradient() =>
            gradient;

        private void SetGradient(ColorGradient e)
        {
            gradient = e;
        }

        public decimal? GetMinValue() =>
            minValue;

        private void SetMinValue(decimal? e)
        {
            minValue = e;
        }

        public decimal? GetMaxValue() =>
            maxValue;

        private void SetMaxValue(decimal? e)
        {
            maxValue = e;
        }

        private void dje_z3VMW6XWH7CX2QEQ_ejd(object e, RoutedEventArgs s)
        {
            gradientEditor.SetGradient(GetGradient());
            gradientEditor.SetMinValue(GetMinValue());
            gradientEditor.SetMaxValue(GetMaxValue());
            gradientEditor.Initialize();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            SaveWindowLocation();
            base.OnClosing(e);
        }

        private void AcceptButton_Click(object e, RoutedEventArgs s)
        {
            if (!gradientEditor.ValidateInput())
            {
                return;
            }
            gradientEditor.ApplyChanges();
            DialogResult = true;
        }

        private void LoadWindowLocation()
        {
            ConfigurationUtil.ReadWindowLocation(this, AppHost.GetSettings().ColorGradientDialogLocation, false);
        }

        private void SaveWindowLocation()
        {
            ConfigurationUtil.SaveWindowLocation(this, AppHost.GetSettings().ColorGradientDialogLocation);
        }

        public static bool ShowGradientDialog(ColorGradient e, string s, decimal? v, decimal? x, Window y)
        {
            bool expected = true;
            ColorGradientDialog dialog = new ColorGradientDialog();
            dialog.SetGradient(e);
            dialog.Title = s;
            dialog.SetMinValue(v);
            dialog.SetMaxValue(x);
            dialog.Owner = y;
            bool? result = dialog.ShowDialog();
            return ((result.GetValueOrDefault() == expected) & result.HasValue);
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(StringTable.GetString(1647239476), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate CreateHandlerDelegate(Type e, string s) =>
            Delegate.CreateDelegate(e, this, s);

        [EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        void IComponentConnector.Connect(int e, object s)
        {
            switch (e)
            {
                case 1:
                    gradientEditor = (ColorGradientEditor) s;
                    break;

                case 2:
                    closeButton = (Button) s;
                    closeButton.Click += new RoutedEventHandler(AcceptButton_Click);
                    break;

                case 3:
                    cancelButton = (Button) s;
                    break;

                default:
                    contentLoaded = true;
                    break;
            }
        }
    }
}
