namespace Views {
   internal sealed class VerificationConditionEditor5 : ActionEditorBase2, System.Windows.Markup.IComponentConnector {
      internal System.Windows.Controls.Border conditionBorder;
      internal ToggleImageButton usedToggle;
      internal ConditionTextBox conditionText;
      internal TypifiedNumberBox numberBox;
      internal System.Windows.Controls.Label SecondaryLabel;
      internal Morph.Controls.ImageButton editButton;
      private bool __contentLoaded;

      public VerificationConditionEditor5() {
         this.InitializeComponent();
         return;
      }

      public new Morph.CSContracts.Actions.Verify.VerificationConditionNumber GetCondition() {
         return (Morph.CSContracts.Actions.Verify.VerificationConditionNumber)(object)base.GetCondition();
      }

      protected override void LoadState() {
         base.LoadState();
         ((System.Windows.Controls.ContentControl)conditionText).Content = (object)((Morph.CSContracts.Actions.Verify.VerificationCondition)GetCondition()).DisplayText;
         ((System.Windows.Controls.ContentControl)SecondaryLabel).Content = (object)GetCondition().DisplayText2;
         numberBox.AllowNegative = GetCondition().AllowDecimal;
         TypifiedNumberBox editor = this.numberBox;
         System.Nullable<decimal> value;
         if (!this.GetCondition().AllowDecimal)
         {
            value = new System.Nullable<decimal>(System.Decimal.One);
         }
         else
         {
            System.Nullable<decimal> arg = default(System.Nullable<decimal>);
            value = arg;
         }
         editor.LowerBound = value;
         this.SetUsed(((Morph.CSContracts.Actions.Verify.VerificationCondition)this.GetCondition()).IsUsed);
         this.Value = this.GetCondition().Value.Clone();
         this.UpdateControls();
         return;
      }

      public override void LogChanges(NamedItemCollection b) {
         if (IsUsedChecked() != ((Morph.CSContracts.Actions.Verify.VerificationCondition)GetCondition()).IsUsed) {
            (b).AddItem((object)this.GetCondition(), (ResourceStrings.ResolveString(548660214)), (object)((Morph.CSContracts.Actions.Verify.VerificationCondition)this.GetCondition()).IsUsed, (object)this.IsUsedChecked());
         }
         if (IsUsedChecked()) {
            if (!(Value.Equals((GetCondition()).Value))) {
               (b).AddItem((object)this.GetCondition(), (ResourceStrings.ResolveString(548617303)), (object)this.GetCondition().Value, (object)(this.Value));
            }
            base.LogChanges(b);
         }
         return;
      }

      public override void SaveState() {
         ((Morph.CSContracts.Actions.Verify.VerificationCondition)this.GetCondition()).IsUsed = IsUsedChecked();
         if (IsUsedChecked()) {
            this.GetCondition().Value = this.Value;
            base.SaveState();
         }
         return;
      }

      private void UpdateControls() {
         Morph.Wpf.Common.Utils.WpfUtil.EnableControls(IsUsedChecked(), new System.Windows.UIElement[] {this.editButton, (System.Windows.UIElement)(object)this.numberBox});
         Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!(string.IsNullOrEmpty((((object)((System.Windows.Controls.ContentControl)this.SecondaryLabel).Content))?.ToString())), new System.Windows.UIElement[] {this.SecondaryLabel});
         return;
      }

      private void OnUsedChanged(object b, System.Windows.RoutedEventArgs d) {
         UpdateControls();
         return;
      }

      private void OnLabelMouseUp(object b, System.Windows.Input.MouseButtonEventArgs d) {
         ToggleImageButton toggle = this.usedToggle;
         System.Nullable<bool> value;
         System.Nullable<bool> isChecked = ((System.Windows.Controls.Primitives.ToggleButton)toggle).IsChecked;
         if (!isChecked.HasValue)
         {
            System.Nullable<bool> arg = default(System.Nullable<bool>);
            value = arg;
         }
         else
         {
            value = new System.Nullable<bool>(!isChecked.GetValueOrDefault());
         }
         ((System.Windows.Controls.Primitives.ToggleButton)toggle).IsChecked = value;
         return;
      }

      private void OnEditClick(object b, System.Windows.RoutedEventArgs d) {
         EditVerdict();
         return;
      }

      public bool IsUsedChecked() {
         return ((System.Windows.Controls.Primitives.ToggleButton)(object)this.usedToggle).IsChecked.Value;
      }

      public void SetUsed(bool b) {
         ((System.Windows.Controls.Primitives.ToggleButton)(object)this.usedToggle).IsChecked = new System.Nullable<bool>(b);
         return;
      }

      public Morph.CSContracts.TypifiedNumber Value {
         get {
            return numberBox.TypifiedNumber;
         }

         set {
            numberBox.BindTo(value, Action?.FirstInput);
            return;
         }
      }

      public bool IsBorderVisible {
         get {
            return ActionEditorBase2.HasBottomBorder((System.Windows.Controls.Border)(object)this.conditionBorder);
         }

         set {
            ActionEditorBase2.SetBottomBorder((System.Windows.Controls.Border)(object)this.conditionBorder, value);
            return;
         }
      }

      [System.Diagnostics.DebuggerNonUserCode]
      [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
      public void InitializeComponent() {
         if (!(this.__contentLoaded)) {
            this.__contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(ResourceStrings.ResolveString(548659540), System.UriKind.@Relative);
            System.Windows.Application.LoadComponent((object)this, (resourceLocator));
         }
         else {
            return;
         }
      }

      [System.Diagnostics.DebuggerNonUserCode]
      [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
      internal System.Delegate CreateHandlerDelegate(System.Type b, string d) {
         return System.Delegate.CreateDelegate((b), (object)this, (d));
      }

      [System.Diagnostics.DebuggerNonUserCode]
      [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
      [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
      void System.Windows.Markup.IComponentConnector.Connect(int b, object d) {
         switch (b) {
            case 1:
               this.conditionBorder = (System.Windows.Controls.Border)d;
               break;
            case 2:
               this.usedToggle = (ToggleImageButton)d;
               break;
            case 3:
               this.conditionText = (ConditionTextBox)d;
               break;
            case 4:
               this.numberBox = (TypifiedNumberBox)d;
               break;
            case 5:
               this.SecondaryLabel = (System.Windows.Controls.Label)d;
               break;
            case 6:
               this.editButton = (Morph.Controls.ImageButton)d;
               break;
            default:
               this.__contentLoaded = true;
               break;
         }
         return;
      }

   }
}
