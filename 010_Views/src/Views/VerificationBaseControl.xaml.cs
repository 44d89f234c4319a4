namespace Views {
    using Morph.CSContracts.Actions.Verify;
    
    
    internal sealed partial class VerificationView : VerifyActionPanelBase {
        
        /// <summary>
        /// Editor panel for a general verification; each named rule editor in the markup maps to
        /// one rule of the verification passed in.
        /// </summary>
        public VerificationView(Morph.CSContracts.Actions.Verify.VerificationBase verification) : 
                base(verification) {
            this.InitializeComponent();
        }
        
        private Morph.CSContracts.Actions.Verify.GeneralVerification GetGeneralVerification() {
            // The cast assumes the verification given to the constructor is a GeneralVerification;
            // any other type throws InvalidCastException on first use.
            return ((Morph.CSContracts.Actions.Verify.GeneralVerification)(this.GetVerification()));
        }
        
        public override void Initialize() {
            this.NoDuplicatesRule.SetCondition(this.GetGeneralVerification().NoDuplicates);
            this.HasNonEmptyValuesRule.SetCondition(this.GetGeneralVerification().HasNonEmptyValues);
            this.NoEmptyValuesRule.SetCondition(this.GetGeneralVerification().NoEmptyValues);
            this.NoErrorsRule.SetCondition(this.GetGeneralVerification().NoErrors);
            this.MatchesRegExRule.SetRule(this.GetGeneralVerification().MatchesRegEx);
            this.ValuesFromColumnRule.SetRule(this.GetGeneralVerification().ValuesFromColumn);
            this.TableNotEmptyRule.SetCondition(this.GetGeneralVerification().TableNotEmpty);
        }
        
        /// <summary>
        /// The toggle and item editors (ActionEditorBase2) log their changes with LogChanges while the
        /// other editors use CollectChanges; every rule editor must be listed here or its edits are lost.
        /// </summary>
        public override void ApplyPropertyChanges(NamedItemCollection changes) {
            this.NoDuplicatesRule.LogChanges(changes);
            this.HasNonEmptyValuesRule.LogChanges(changes);
            this.NoEmptyValuesRule.LogChanges(changes);
            this.NoErrorsRule.LogChanges(changes);
            this.MatchesRegExRule.CollectChanges(changes);
            this.ValuesFromColumnRule.CollectChanges(changes);
            this.TableNotEmptyRule.LogChanges(changes);
        }
        
        /// <summary>
        /// Reset saves every editor (SaveState or ApplyChanges), so a new rule editor added to the markup also
        /// needs a line here.
        /// </summary>
        public override void Reset() {
            this.NoDuplicatesRule.SaveState();
            this.HasNonEmptyValuesRule.SaveState();
            this.NoEmptyValuesRule.SaveState();
            this.NoErrorsRule.SaveState();
            this.MatchesRegExRule.ApplyChanges();
            this.ValuesFromColumnRule.ApplyChanges();
            this.TableNotEmptyRule.SaveState();
        }
    }
}
