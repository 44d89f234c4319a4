/*
 * Two small WPF user controls route clicks to help navigation and to cancelling their host window,
 * and a table dependency report fills the groups its base report asks for. In the report, the
 * constructor registers five dependency kinds, and each matching override queries
 * ModelDependencies for the table held in the Table property. Most queries run against a new Model
 * built over Morph.Global.Module. Table has to be assigned before any override runs, because each
 * one reads it directly.
 */
namespace Views {

    internal sealed partial class HelpLinkView : System.Windows.Controls.UserControl {
        public HelpLinkView() {
            this.InitializeComponent();
        }

        private void OnHelpLinkClick(object sender, System.Windows.RoutedEventArgs e) {
            // The help target is a localized resource string looked up by numeric id, not a
            // literal.
            HelpNavigator.Open(ResourceStrings.GetString(-1197508927));
        }
    }

    internal sealed partial class CancelButtonView : System.Windows.Controls.UserControl {
        public CancelButtonView() {
            this.InitializeComponent();
        }

        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            // GetWindow finds the Window that hosts this control, so the same view cancels
            // whichever dialog contains it.
            WindowCommands.Cancel(System.Windows.Window.GetWindow(this));
        }
    }

    internal sealed class TableDependencyReport : DependencyReportBase {
        private Morph.CSContracts.Table table;
        public TableDependencyReport() {
            // Each kind listed here has its own override below that builds its groups.
            this.SetDependencyTypes(new Morph.CSContracts.DependencyType[]{Morph.CSContracts.DependencyType.Calls, Morph.CSContracts.DependencyType.Connectors, Morph.CSContracts.DependencyType.Paths, Morph.CSContracts.DependencyType.ExternalPrograms, Morph.CSContracts.DependencyType.Tables});
        }

        public Morph.CSContracts.Table Table {
            get {
                return this.table;
            }

            set {
                this.table = value;
            }
        }

        protected override System.Collections.Generic.List<DependencyGroup> GetCallDependencies() {
            // The whole call list goes into one untitled group. The result is cast to the
            // non-generic IList, which the DependencyGroup constructor takes.
            return new System.Collections.Generic.List<DependencyGroup>() {new DependencyGroup((System.Collections.IList)Morph.Engine.ModelDependencies.GetCallsForTable(new Morph.Engine.Model(Morph.Global.Module), this.Table))};
        }

        protected override System.Collections.Generic.List<DependencyGroup> GetConnectorDependencies() {
            // The connector collection and the model are passed in, and the single result is then
            // split into two groups below.
            var source = Morph.Engine.ModelDependencies.GetConnectorsForTable(Morph.DataConnectors.DataConnectorRepositoryManager.SafeGetDataConnectorCollection(), new Morph.Engine.Model(Morph.Global.Module), this.Table);
            // Connectors are divided by IsShared into two titled groups, shared first. The two
            // predicates are opposites, so each connector appears in exactly one group. ToList
            // stores each filtered result as a list.
            var modelDependency = new DependencyGroup(ResourceStrings.GetString(-1197539893), System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(source, delegate (Morph.CSContracts.ModelDependencies.ConnectorDependency connector)
            {
                return connector.IsShared;
            })));
            var modelDependency2 = new DependencyGroup(ResourceStrings.GetString(-1197539914), System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(source, delegate (Morph.CSContracts.ModelDependencies.ConnectorDependency connector)
            {
                return !connector.IsShared;
            })));
            return new System.Collections.Generic.List<DependencyGroup>() {modelDependency, modelDependency2};
        }

        protected override System.Collections.Generic.List<DependencyGroup> GetPathDependencies() {
            return new System.Collections.Generic.List<DependencyGroup>() {new DependencyGroup((System.Collections.IList)Morph.Engine.ModelDependencies.GetPathsForTable(new Morph.Engine.Model(Morph.Global.Module), this.Table))};
        }

        protected override System.Collections.Generic.List<DependencyGroup> GetExternalProgramDependencies() {
            return new System.Collections.Generic.List<DependencyGroup>() {new DependencyGroup((System.Collections.IList)Morph.Engine.ModelDependencies.GetExternalProgramsForTable(new Morph.Engine.Model(Morph.Global.Module), this.Table))};
        }

        protected override System.Collections.Generic.List<DependencyGroup> GetTableRelations() {
            // One group lists the tables this table depends on and the other the tables that
            // depend on it. The second lookup is scoped to the table's own Module, so a null Table
            // throws here.
            var modelDependency = new DependencyGroup(ResourceStrings.GetString(-1197539929), (System.Collections.IList)Morph.Engine.ModelDependencies.GetDependentOnTables(this.Table));
            var modelDependency2 = new DependencyGroup(ResourceStrings.GetString(-1197540565), (System.Collections.IList)Morph.Engine.ModelDependencies.GetDependentTables(this.Table.Module, this.Table));
            return new System.Collections.Generic.List<DependencyGroup>() {modelDependency, modelDependency2};
        }

        protected override string GetHeading() {
            // The heading is also taken from the resource strings by id.
            return ResourceStrings.GetString(-1197540603);
        }
    }
}
