/*
 * Edits the SQL query of a database query result through a working copy. AddOrRecover clones the
 * result's query, the query dialog edits that clone, Cleared blocks progress while it is empty,
 * and UnAdd assigns it back to the result.
 */
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Queries;
using Morph.Queries;
using Morph.Wpf.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CatalogBrowser
{
    /// <summary>
    /// Interaction logic for QueryState.xaml
    /// </summary>
    internal sealed partial class QueryState : ADBatchStateControl
    {
        public QueryState(CatalogItem item, CatalogResultBase cr) : base(item, cr)
        {
            InitializeComponent();
        }

        public DatabaseQueryResult Cr => (DatabaseQueryResult)this.Result;

        /// <summary>
        /// Working copy of the result's query. It stays null until AddOrRecover runs.
        /// </summary>
        Query _query;
        public override void AddOrRecover() => _query = Cr.Query.Clone();

        public override void UnAdd() => Cr.Query = _query;

        /// <summary>
        /// Requires AddOrRecover to have run first. When the query is empty it focuses the panel,
        /// shows an alert and returns false.
        /// </summary>
        public override bool Cleared(Action adderSummaryUpdater = null)
        {

            if (_query.IsEmpty())
            {
                addPanel.Focus();
                ErrorDialog.ShowAlert("Please define a sql query, before proceeding.", this);
                return false;
            }

            return true;
        }

        void OnQueryDefRequested(object sender, RoutedEventArgs e)
        {

            DispatcherHelper.Run(new Action(delegate
            {
                // Snapshot taken before the dialog edits _query by ref; if the dialog returns
                // false the snapshot is restored, discarding those edits.
                var q = _query.Clone();
                if (!QueryWindow.ShowQueryDialog(ref _query, null, null, Window.GetWindow(this)))
                {
                    _query = q;
                }
            }), true, null);

        }
    }
}
