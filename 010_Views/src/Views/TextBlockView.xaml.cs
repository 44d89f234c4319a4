namespace Views {
    internal sealed partial class TextBlockView : global::System.Windows.Controls.UserControl {
        
        public TextBlockView() {
            this.InitializeComponent();
        }
        
        public string Text
        {
            get
            {
                return this.Label.Text;
            }
            set
            {
                this.Label.Text = value;
            }
        }
    }
}
