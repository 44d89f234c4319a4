/*
 * Edits the query of a database-query catalog result on a private copy: ShowProperties clones the
 * result's query, the query dialog works on that copy, and GetPropertyChanges writes it back.
 * ShowProperties has to run first, since the query field stays null until then.
 */
using System;
using System.Windows;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Queries;
using Morph.Queries;

#nullable enable
namespace App.Dialogs
{
    internal sealed partial class DatabaseQueryEditor : CatalogItemEditorBase2
    {
        private Query query;

        public DatabaseQueryEditor(CatalogItem item, CatalogResultBase result)
            : base(item, result)
        {
            this.InitializeComponent();
        }

        public DatabaseQueryResult GetQueryResult()
        {
            // Direct cast, so a Result of any other type throws InvalidCastException.
            return (DatabaseQueryResult) this.Result;
        }

        public override void ShowProperties()
        {
            this.query = this.GetQueryResult().Query.Clone();
        }

        public override void GetPropertyChanges()
        {
            this.GetQueryResult().Query = this.query;
        }

        public override bool Validate(Action callback = null)
        {
            if (this.query.IsEmpty())
            {
                this.QueryButton.Focus();
                MessageBoxService.ShowError("Create the query", (DependencyObject) this);
                return false;
            }

            return true;
        }

        private void OnQueryButtonClick(object sender, RoutedEventArgs e)
        {
            this.OpenQueryEditor();
        }

        private void OpenQueryEditor()
        {
            DeferredActions.Run(new Action(this.EditQuery), true, null);
        }

        private void EditQuery()
        {
            // The dialog takes the query by ref; when it returns false, the clone taken here
            // replaces whatever it left in the field.
            Query backup = this.query.Clone();
            if (!QueryWindow.ShowQueryDialog(ref this.query, null, null, Window.GetWindow((DependencyObject) this)))
                this.query = backup;
        }
    }
}
