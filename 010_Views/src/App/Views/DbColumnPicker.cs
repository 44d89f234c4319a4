/*
 * A picker list of DbColumn items. FillWithColumn loads the columns, with an optional preselected
 * entry built from a name, and passes along a DbColumnComparer. Each row shows one image and one
 * piece of text. The image is a fixed icon for the item that is the same reference as the one
 * lqq() returns, and a data-type icon for every other item.
 */
using System.Collections.Generic;
using System.Windows;
using Morph.CSContracts.Database;
using Morph.CSContracts.Util;

namespace App.Views
{
	internal sealed class DbColumnPicker : ItemListBase<DbColumn>
	{
		private DbColumnComparer columnComparer = new DbColumnComparer();

		public DbColumnPicker()
		{
			lqx(StringLookup.beh(-1811198428));
			lqz(StringLookup.beh(-1811199543));
			lqt(StringLookup.beh(-1811162440));
			lqv(StringLookup.beh(-1811261231));
			lrf(StringLookup.beh(-1811261246));
			lsh(StringLookup.beh(-1811162440));
			lsf(true);
		}

		public void FillWithColumn(List<DbColumn> columns, string selectedName)
		{
			if (string.IsNullOrEmpty(selectedName))
			{
				// With no name given, null is passed in place of a preselected column.
				lrk(columns, null, columnComparer, false, 1);
			}
			else
			{
				lrk(columns, new DbColumn(selectedName), columnComparer, false, 1);
			}
		}

		protected override System.Windows.Media.ImageSource[] GetItemImages(int index)
		{
			DbColumn dbColumn = (DbColumn)lsi()[index];
			if (ReferenceEquals(dbColumn, lqq()))
			{
				return new System.Windows.Media.ImageSource[1]
				{
					AppShell.kto()
				};
			}
			return new System.Windows.Media.ImageSource[1]
			{
				AppShell.ktr(dbColumn.DataType)
			};
		}

		protected override string GetItemText(int index, int column)
		{
			string text = base.GetItemText(index, column);
			if (string.IsNullOrEmpty(text))
			{
				// When the base text for any cell is null or empty, the column's NativeType is
				// shown instead.
				return ((DbColumn)lsi()[index]).NativeType;
			}
			return text;
		}
	}
}
