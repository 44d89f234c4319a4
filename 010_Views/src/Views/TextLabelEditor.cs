namespace Views
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;

	internal sealed class TextLabelEditor : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
		
		internal System.Windows.Controls.TextBlock ValueBlock;
		
		private bool _contentLoaded;

		public TextLabelEditor() {
			this.InitializeComponent();
		}

		public string Value {
			get {
				return this.ValueBlock.Text;
			}
			set {
				this.ValueBlock.Text = value;
			}
		}

		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent() {
			if (_contentLoaded) {
				return;
			}
			_contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/Morph.CSContracts;component/commands/morph.cscontracts.gateway.wpf.gen.presentatio" +
					"n.gen_unzipcontrol.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		internal System.Delegate CreateMarkupDelegate(System.Type delegateType, string handler) {
			return System.Delegate.CreateDelegate(delegateType, this, handler);
		}
		
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
			switch (connectionId)
			{
			case 1:
			this.ValueBlock = ((System.Windows.Controls.TextBlock)(target));
			return;
			}
			this._contentLoaded = true;
		}
	}
}
