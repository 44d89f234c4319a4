/*
 * Draws one status item as a small indicator whose background brush and visible dots depend on the
 * item's kind. The item is set once by the second constructor, and UpdateView copies its title and
 * kind into the controls. The parameterless constructor leaves the view as the markup defines it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Resources;
using static Morph.Global;
using Morph.Wpf.Common.Utils;
#pragma warning disable CS1591

namespace Views
{
    internal sealed partial class StatusIndicator : System.Windows.Controls.UserControl
    {
        
        private StatusItem statusItem;
        
        public StatusIndicator()
        {
            this.InitializeComponent();
        }
        
        public StatusIndicator(StatusItem bell) : 
                this()
        {
            this.SetStatusItem(bell);
            this.UpdateView();
        }
        
        public StatusItem GetStatusItem()
        {
            return this.statusItem;
        }
        
        private void SetStatusItem(StatusItem b)
        {
            this.statusItem = b;
        }
        
        public void UpdateView()
        {
            // With no item nothing is touched, which is the case for an indicator built with the
            // parameterless constructor.
            if (this.GetStatusItem() == null) {
                return;
            }
            this.TitleText.Text = this.GetStatusItem().Title;
            // Highlighted items use the loading brush and every other kind uses the menu brush.
            // The visible dot follows the kind: NewBell gets the pending dot, Standard gets the
            // two running dots and the title, and Highlighted gets the highlight dot.
            this.BackgroundRectangle.Fill = ((this.GetStatusItem().GetKind() == StatusItem.StatusKind.Highlighted) ? (Brush)this.FindResource(Styles.LoadingBrushKey) : (Brush)this.FindResource(Styles.MenuBrushKey));
            WpfUtil.SetVisibility(this.GetStatusItem().IsResizable(), this.IconPath);
            WpfUtil.SetVisibility((this.GetStatusItem().GetKind() == StatusItem.StatusKind.NewBell), this.PendingDot);
            WpfUtil.SetVisibility((this.GetStatusItem().GetKind() == StatusItem.StatusKind.Standard), this.RunningDotA, this.RunningDotB);
            WpfUtil.SetVisibility((this.GetStatusItem().GetKind() == StatusItem.StatusKind.Highlighted), this.HighlightDot);
            WpfUtil.SetVisibility((this.GetStatusItem().GetKind() == StatusItem.StatusKind.Standard), this.TitleText);
            // The margin is only ever cleared here, never restored. Because the item is set once
            // in the constructor, it cannot change from resizable to not.
            if(this.GetStatusItem().IsResizable()) {
                this.BackgroundRectangle.Margin = new Thickness(0);
            }
        }
    }
}
