using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Morph.CSContracts.Util;
namespace Views
{
    internal sealed class StatusCell : UserControl, IComponentConnector
    {
        private bool isActive;
        internal Border backgroundBorder;
        internal TextBlock valueText;
        private bool contentLoaded;
        public StatusCell()
        {
            InitializeComponent();
            SetActive(false);
            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
        }

        /// <summary>
        /// We design THIS control not for being dynamically sized, but
        /// just a label.  However, since we use a TextBlock instead of a Label,
        /// we hide the text if it doesn't fit.
        /// </summary>
        private void OnSizeChanged(object e, System.Windows.SizeChangedEventArgs v)
        {
            WpfUtil.SetVisibility(valueText.ActualWidth < v.NewSize.Width, valueText);
        }
        public string CellText
        {
            get { return valueText.Text; }
            set { valueText.Text = value; }
        }
        /// <summary>
        /// When highlighted, we use a more pronounced color
        /// </summary>
        public bool GetIsActive()
        {
            return isActive;
        }
        /// <summary>
        /// When highlighted, we use a more pronounced color
        /// </summary>
        public void SetActive(bool e)
        {
            this.isActive = e;
            this.backgroundBorder.Background =
                (Brush)this.FindResource(GetIsActive()
                    ? ResourceStrings.Lookup(1419660529)
                    : ResourceStrings.Lookup(1419660501));
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            Uri resourceLocator = new Uri(ResourceStrings.Lookup(1419660431), UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int e, object v)
        {
            switch (e)
            {
            case 1:
                this.backgroundBorder = (System.Windows.Controls.Border)v;
                return;
            case 2:
                this.valueText = (System.Windows.Controls.TextBlock)v;
                return;
            default:
                this.contentLoaded = true;
                return;
            }
        }
    }
}
