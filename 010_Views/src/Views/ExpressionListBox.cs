/*
 * A list box that lists a query builder's expression items sorted by name and lets the user add,
 * edit or delete SQL expressions through ExpressionEditForm. The setters must be called before
 * use: the edit form receives the expression collection, table, columns and data reader, and
 * SetQuery fills the list. Each successful edit is applied to the query builder and announced
 * through ExpressionsChanged. Exceptions from item checks go to ErrorRaised instead of
 * propagating.
 */
namespace Views {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Morph.CSContracts;
	using Morph.CSContracts.Queries;
	using Morph.CSContracts.DataConnectors;
	using Morph.DataDrivers.Database;
	using Morph.DataDrivers.Database.Dispatchers;
	using Morph.CSContracts.Database;
	using Morph.Queries;

	internal sealed class ExpressionListBox : ParameterListBox {

		/// <summary>
		/// Lookup source for GetSelectedExpression, which matches list items to expressions by
		/// name.
		/// </summary>
		private SqlExpressionCollection expressions;

		private DbTable table;

		private List<DbColumn> columns;

		private DataReaderDispatcher dataReader;

		private QueryBuilder query;

		private EventHandler expressionsChanged;

		private ErrorEventHandler2 errorRaised;
		public ExpressionListBox() {
			this.Configure(true, (StringTable.Lookup(1419670717)), (StringTable.Lookup(1419718983)), (StringTable.Lookup(1419691840)));
		}

		public SqlExpressionCollection GetSqlExpressions() {
			return this.expressions;
		}

		public void SetSqlExpressions(SqlExpressionCollection e) {
			this.expressions = e;
		}

		public DbTable GetTable() {
			return this.table;
		}

		public void SetTable(DbTable e) {
			this.table = e;
		}

		public List<DbColumn> GetColumns() {
			return this.columns;
		}

		public void SetColumns(List<DbColumn> e) {
			this.columns = e;
		}

		public DataReaderDispatcher GetDataReader() {
			return this.dataReader;
		}

		public void SetDataReader(DataReaderDispatcher e) {
			this.dataReader = e;
		}

		public QueryBuilder GetQuery() {
			return this.query;
		}

		public void SetQuery(QueryBuilder e) {
			this.query = e;
			this.RefreshItems();
		}

		/// <summary>
		/// Throws if no query has been set, since the query's Expressions are read directly.
		/// </summary>
		public void RefreshItems() {
			this.Items.Clear();
			{
				// The typed range variable casts each element to QueryBuilderItem, so any other
				// element type would throw here.
				var sortedItems = from QueryBuilderItem expressionItem in this.query.Expressions orderby expressionItem.Name select expressionItem;
				foreach (var item in sortedItems) {
					this.Items.Add(item);
				}
			}
		}

		public bool AddExpression() {
			// A null first argument asks the form for a new expression; a null result leaves the
			// query untouched and returns false.
			SqlExpression v = ExpressionEditForm.EditExpression(null, this.GetSqlExpressions(), this.GetTable(), this.GetColumns(), this.GetDataReader());
			if ((v != null)) {
				this.GetQuery().AddExpression(v.Name, v.Expression);
				this.OnExpressionsChanged(EventArgs.Empty);
				return true;
			}
			return false;
		}

		public bool UpdateExpression() {
			if ((this.GetSelectedExpression() == null)) {
				return false;
			}
			// The old name is read before editing because the form may rename the expression;
			// UpdateExpression needs it to find the entry, e.g. renaming "Total" to "Sum" passes
			// ("Total", "Sum", expression).
			string name = this.GetSelectedExpression().Name;
			SqlExpression v = ExpressionEditForm.EditExpression(this.GetSelectedExpression(), this.GetSqlExpressions(), this.GetTable(), this.GetColumns(), this.GetDataReader());
			if ((v != null)) {
				this.GetQuery().UpdateExpression(name, v.Name, v.Expression);
				this.OnExpressionsChanged(EventArgs.Empty);
				return true;
			}
			return false;
		}

		public bool DeleteExpression() {
			if ((this.GetSelectedExpression() == null)) {
				return false;
			}
			// The name is captured first because, once the expression leaves the collection,
			// GetSelectedExpression's FindByKey can no longer find it.
			string name = this.GetSelectedExpression().Name;
			bool v = MessageService.Confirm((StringTable.Lookup(1419680043) + (name + StringTable.Lookup(1419719612))), null);
			if (v) {
				this.GetSqlExpressions().Remove(this.GetSelectedExpression());
				this.GetQuery().RemoveExpression(name);
				this.OnExpressionsChanged(EventArgs.Empty);
				return true;
			}
			return false;
		}

		public bool CanUpdateExpression() {
			return (this.GetSelectedExpression() != null);
		}

		public bool CanDeleteExpression() {
			return (this.GetSelectedExpression() != null);
		}

		/// <summary>
		/// Returns null when nothing is selected or when FindByKey finds no expression for the
		/// item's name.
		/// </summary>
		public SqlExpression GetSelectedExpression() {
			if ((this.GetSelectedItem() != null)) {
				return this.GetSqlExpressions().FindByKey(this.GetSelectedItem().Name);
			}
			return null;
		}

		public QueryBuilderItem GetSelectedItem() {
			if ((this.SelectedItem != null)) {
				// Throws InvalidCastException if the selected item is not a QueryBuilderItem.
				return ((QueryBuilderItem)(this.SelectedItem));
			}
			return null;
		}
		protected override void OnItemChecked(ObjectEventArgs e) {
			try {
				QueryBuilderItem item = ((QueryBuilderItem)(e.Object));
				// Only items whose ModelOrdinal is 0 are passed to the query; the base handler
				// runs for every item.
				if ((item.ModelOrdinal == 0)) {
					this.GetQuery().ApplyItemCheck(item);
				}
				base.OnItemChecked(e);
			}
			catch (Exception ex) {
				// Any failure, including a bad cast, is reported with a null message rather than
				// thrown.
				this.ReportException(ex, null);
			}
		}

		public event EventHandler ExpressionsChanged {
			// Lock-free subscribe: combine with the handler read earlier, and retry if another
			// thread replaced the field before CompareExchange.
			add {
				EventHandler v;
				EventHandler current = this.expressionsChanged;
				do {
					v = current;
					System.EventHandler combined = ((EventHandler)(System.Delegate.Combine(v, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.expressionsChanged, combined, v);
				} while ((current != v));
			}
			// Same retry loop as add, using Delegate.Remove.
			remove {
				EventHandler v;
				EventHandler current = this.expressionsChanged;
				do {
					v = current;
					System.EventHandler combined = ((EventHandler)(System.Delegate.Remove(v, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.expressionsChanged, combined, v);
				} while ((current != v));
			}
		}

		public event ErrorEventHandler2 ErrorRaised {
			add {
				ErrorEventHandler2 v;
				ErrorEventHandler2 current = this.errorRaised;
				do {
					v = current;
					ErrorEventHandler2 combined = ((ErrorEventHandler2)(System.Delegate.Combine(v, value)));
					current = System.Threading.Interlocked.CompareExchange<ErrorEventHandler2>(ref this.errorRaised, combined, v);
				} while ((current != v));
			}
			remove {
				ErrorEventHandler2 v;
				ErrorEventHandler2 current = this.errorRaised;
				do {
					v = current;
					ErrorEventHandler2 combined = ((ErrorEventHandler2)(System.Delegate.Remove(v, value)));
					current = System.Threading.Interlocked.CompareExchange<ErrorEventHandler2>(ref this.errorRaised, combined, v);
				} while ((current != v));
			}
		}

		protected void OnExpressionsChanged(EventArgs e) {
			// Copying to a local keeps a concurrent unsubscribe from nulling the delegate between
			// the check and the call.
			EventHandler handler = this.expressionsChanged;
			if ((handler != null)) {
				handler(this, e);
			}
		}

		protected void OnErrorRaised(ErrorEventArgs2 e) {
			ErrorEventHandler2 handler = this.errorRaised;
			if ((handler != null)) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Wraps the exception and optional message so ErrorRaised subscribers receive both.
		/// </summary>
		protected void ReportException(Exception e, string v) {
			this.OnErrorRaised(new ErrorEventArgs2(e, v));
		}
	}
}
