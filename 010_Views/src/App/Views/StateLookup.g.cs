namespace App.Views {
    
    
    internal sealed class StateLookup : bx<Morph.CSContracts.ReferenceBooks.Countries.State> {
        
        public StateLookup() {
            this.bya(true);
            this.bye(false);
            this.bwz("Alle");
            System.Collections.Generic.List<GridColumn> ctiFields = new System.Collections.Generic.List<GridColumn>() {
                    new GridColumn(string.Empty, "Alle")};
            this.bxd(ctiFields);
        }
        
        public void SetStates(Morph.CSContracts.ReferenceBooks.Countries.State[] countries) {
            this.bxc(System.Linq.Enumerable.ToList<Morph.CSContracts.ReferenceBooks.Countries.State>(countries), null, null, 0);
        }
    }
}
