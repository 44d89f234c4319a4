using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace Views {
    internal sealed partial class ModelItemsView : System.Windows.Controls.UserControl {
        
        public static readonly DependencyProperty ModelObjectProperty =
            DependencyProperty.Register(StringTable.Lookup(1419715912), typeof(Morph.CSContracts.ModelObject), typeof(Views.ModelItemsView), new FrameworkPropertyMetadata((object)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        public ModelItemsView() {
            this.InitializeComponent();
        }
        
        public void ApplyAction(Morph.CSContracts.Transformations.ActionBase action, ActionState state) {
            if (this.IsLoaded && action != null) {
                var item = global::Morph.CSContracts.Util.WpfUtil.FindItemControl<ActionItemView>(this.ItemsHost, action, StringTable.Lookup(1419715934), false);
                if (item != null) {
                    item.ApplyState(state);
                }
            }
        }
        
        public global::Morph.CSContracts.ModelObject ModelObject {
            get {
                return ((Morph.CSContracts.ModelObject)(this.GetValue(Views.ModelItemsView.ModelObjectProperty)));
            }
            set {
                this.SetValue(Views.ModelItemsView.ModelObjectProperty, value);
            }
        }
    }
}
