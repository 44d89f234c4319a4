/*
 * Adapts a generic list model to choosing a Table, either among existing tables or with a new, not
 * yet created table offered at the top. LoadTables and AddNewTable both drop the excluded table,
 * sort by TabName and then Name, and move the caller's first table to the front. In adding mode a
 * placeholder Table stands for the new entry, so the two getters translate it: no existing table
 * is returned, and the name is returned without the marker suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts;

namespace Views
{
     internal sealed class TableChoiceModel : ListBase<Table>
     {
          /// <summary>
          /// Set by LoadTables and AddNewTable; tells the getters whether newTable may be the
          /// selection.
          /// </summary>
          Boolean bIsAdding;
          Table newTable;
          String newTableName = String.Empty;

          public TableChoiceModel()
          {
               SetTitle(StringTable.Get(-891085410));
               SetPrompt(StringTable.Get(-891077147));
               SetItemLabel(StringTable.Get(-891066873));
               SetListLabel(StringTable.Get(-891066855));
               SetNameLabel(StringTable.Get(-891066873));
               SetShowNameBox(true);
          }
          public Boolean IsAdding()
          {
               return bIsAdding;
          }
          void SetIsAdding(Boolean value)
          {
               bIsAdding = value;
          }
          public void LoadTables(IEnumerable<Table> tables, Table selected, Table excluded, Table first)
          {
               SetIsAdding(false);
               // Except yields distinct items, so duplicates are dropped only when excluded is
               // given.
               List<Table> sorted = (excluded != null ? tables.Except(new Table[] { excluded }) : tables)
                                        .OrderBy(t => t.TabName)
                                        .ThenBy(t => t.Name)
                                        .ToList();
               if (first != null)
               {
                    // If first was not in the list, Remove does nothing and Insert still adds it
                    // at position 0.
                    sorted.Remove(first);
                    sorted.Insert(0, first);
               }
               SetItems(sorted, selected, null, false);
          }
          public void AddNewTable(IEnumerable<Table> tables, String name, Table excluded, Boolean bMarkAsNew, Table first)
          {
               SetIsAdding(true);
               // A null table list gives just the placeholder plus first.
               List<Table> sorted = tables != null ? tables.Except(new Table[] { excluded }).ToList() : new List<Table>();
               sorted = sorted.OrderBy(t => t.TabName).ThenBy(t => t.Name).ToList();
               newTableName = name;
               newTable = new Table();
               // The displayed name may carry the marker text, while newTableName keeps the plain
               // name for GetSelectedName.
               newTable.Name = newTableName + (bMarkAsNew ? StringTable.Get(-891066641) : String.Empty);
               sorted.Insert(0, newTable);
               if (first != null)
               {
                    // first goes before the placeholder, so the new entry is then second.
                    sorted.Remove(first);
                    sorted.Insert(0, first);
               }
               SetItems(sorted, newTable, null, false);
          }
          public Table GetSelectedTable()
          {
               if (GetSelectedItem() == null)
               {
                    return null;
               }
               // The placeholder has no real table behind it, so null means a new table is wanted.
               if (IsAdding() && GetSelectedItem() == newTable)
               {
                    return null;
               }
               return GetSelectedItem();
          }
          public String GetSelectedName()
          {
               if (GetSelectedItem() == null)
               {
                    return null;
               }
               if (IsAdding() && GetSelectedItem() == newTable)
               {
                    return newTableName;
               }
               return GetSelectedItem().Name;
          }
     }
}
