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
            this.NoDuplicatesRule.SetRule(this.GetGeneralVerification().NoDuplicates);
            this.HasNonEmptyValuesRule.SetRule(this.GetGeneralVerification().HasNonEmptyValues);
            this.NoEmptyValuesRule.SetRule(this.GetGeneralVerification().NoEmptyValues);
            this.NoErrorsRule.SetRule(this.GetGeneralVerification().NoErrors);
            this.MatchesRegExRule.SetRule(this.GetGeneralVerification().MatchesRegEx);
            this.ValuesFromColumnRule.SetRule(this.GetGeneralVerification().ValuesFromColumn);
            this.TableNotEmptyRule.SetRule(this.GetGeneralVerification().TableNotEmpty);
        }
        
        /// <summary>
        /// Toggle editors record their state with RecordChanges while the other editors use
        /// CollectChanges; every rule editor must be listed here or its edits are lost.
        /// </summary>
        public override void ApplyPropertyChanges(NamedItemCollection changes) {
            this.NoDuplicatesRule.RecordChanges(changes);
            this.HasNonEmptyValuesRule.RecordChanges(changes);
            this.NoEmptyValuesRule.RecordChanges(changes);
            this.NoErrorsRule.RecordChanges(changes);
            this.MatchesRegExRule.CollectChanges(changes);
            this.ValuesFromColumnRule.CollectChanges(changes);
            this.TableNotEmptyRule.CollectChanges(changes);
        }
        
        /// <summary>
        /// Reset calls ApplyChanges on every editor, so a new rule editor added to the markup also
        /// needs a line here.
        /// </summary>
        public override void Reset() {
            this.NoDuplicatesRule.ApplyChanges();
            this.HasNonEmptyValuesRule.ApplyChanges();
            this.NoEmptyValuesRule.ApplyChanges();
            this.NoErrorsRule.ApplyChanges();
            this.MatchesRegExRule.ApplyChanges();
            this.ValuesFromColumnRule.ApplyChanges();
            this.TableNotEmptyRule.ApplyChanges();
        }
    }
}
