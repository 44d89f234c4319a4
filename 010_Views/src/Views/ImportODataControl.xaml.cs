/*
 * Wraps an ImportODataCommandEntities command in an import page whose hooks are all empty.
 * Attaching the page calls OnDataChanged, which does nothing here.
 */
using Morph.CSContracts.Commands;

namespace Views
{
    /// <summary>
    /// Interaction logic for ImportODataControl.xaml
    /// </summary>
    internal sealed partial class ImportFromODataControl : ImportODataPageBase
    {
        public ImportFromODataControl(ImportODataCommandEntities cmd)
            : base(cmd)
        {
            InitializeComponent();
        }

        public ImportODataCommandEntities GetCommand()
        {
            return (ImportODataCommandEntities)GetImportCommand();
        }

        public override void OnPageAttached()
        {
            this.OnDataChanged();
        }

        /// <summary>
        /// Adds nothing, so applying the import context leaves the collection unchanged.
        /// </summary>
        public override void ApplyImportContext(NamedItemCollection changes)
        {
        }

        public override void OnPageLoaded()
        {
        }

        public override void OnPageUnloaded()
        {
        }

        public override void OnDataChanged()
        {
        }
    }
}
