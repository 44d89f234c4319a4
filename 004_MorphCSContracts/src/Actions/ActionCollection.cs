/*
 * Keeps an ordered chain of actions belonging to one Table, in which each action that takes an
 * input reads the first output of the action before it. Every insertion and removal passes through
 * InsertItem or RemoveItem, which rewire FirstInput on the neighbours before the base list
 * changes. This covers Add, the AddRange in the constructor and the Clear-then-Add in Read. Read
 * rebuilds the chain from XML child elements named after action types, which are the same names
 * Save writes.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;
namespace Morph.CSContracts.Actions
{
	public class ActionCollection : System.Collections.ObjectModel.Collection<ActionBase>, IXmlPersistable
	{
		private Table table;

		public ActionCollection(Table table)
		{
			Table = table;
		}

		public ActionCollection(Table table, IEnumerable<ActionBase> actions)
		{
			Table = table;
			AddRange(actions);
		}

		public Table Table
		{
			get
			{
				return table;
			}
			set
			{
				table = value;
			}
		}

		public void AddRange(IEnumerable<ActionBase> items)
		{
			foreach (ActionBase item in items)
			{
				Add(item);
			}
		}

		/// <summary>
		/// The index advances after each insert so the items keep their given order; inserting
		/// [X,Y] at 1 into [A,B] gives [A,X,Y,B].
		/// </summary>
		public void InsertRange(int index, IEnumerable<ActionBase> items)
		{
			foreach (ActionBase item in items)
			{
				Insert(index, item);
				index += 1;
			}
		}

		/// <summary>
		/// This runs before the base list changes, so this[index] is still the action that will
		/// follow the new one. At the front, a new action gets an empty input unless it is a
		/// DeriveTableAction. In [A,B,C], inserting N at 2 gives N the output of B and gives C the
		/// output of N.
		/// </summary>
		protected override void InsertItem(int index, ActionBase item)
		{
			item.Table = Table;

			if (index == 0)
			{
				if (item.InputCount >= 1 && !(item is DeriveTableAction))
				{
					item.FirstInput = ActionMetaDataset.Empty();
				}
				if (Count > 0)
				{
					ActionBase nextAction = this[0];
					if (nextAction.InputCount >= 1)
					{
						nextAction.FirstInput = item.FirstOutput;
					}
				}
			}
			else if (index == Count)
			{
				if (item.InputCount >= 1)
				{
					item.FirstInput = this[Count - 1].FirstOutput;
				}
			}
			else
			{
				if (item.InputCount >= 1)
				{
					item.FirstInput = this[index - 1].FirstOutput;
				}
				if (this[index].InputCount >= 1)
				{
					this[index].FirstInput = item.FirstOutput;
				}
			}

			base.InsertItem(index, item);
		}

		/// <summary>
		/// Relinking happens before the removal. Dropping the first action leaves the next one with
		/// an empty input, and dropping a middle one feeds the previous output to the next.
		/// Removing the last action touches no neighbour.
		/// </summary>
		protected override void RemoveItem(int index)
		{
			if (index == 0 && index < Count - 1)
			{
				ActionBase nextAction = this[index + 1];
				if (nextAction.InputCount > 0)
				{
					nextAction.FirstInput = ActionMetaDataset.Empty();
				}
			}
			else if (index < Count - 1)
			{
				ActionBase previousAction = this[index - 1];
				ActionBase nextAction = this[index + 1];
				if (nextAction.InputCount > 0)
				{
					nextAction.FirstInput = previousAction.FirstOutput;
				}
			}

			base.RemoveItem(index);
		}

		public void ReadReferences()
		{
			foreach (ActionBase action in this)
			{
				action.ReadReferences();
			}
		}

		#region IXmlPersistable Members

		/// <summary>
		/// Each element name selects the action type through ActionBase.Create, and Add appends the
		/// action so it is linked to the one before it.
		/// </summary>
		public void Read(XElement data)
		{
			Clear();
			foreach (XElement elem in data.Elements())
			{
				string actionName = elem.Name.ToString();
				ActionBase action = ActionBase.Create(actionName);
				action.Read(elem);
				Add(action);
			}
		}

		public XElement Save(string name)
		{
			XElement elem = new XElement(name);
			foreach (ActionBase action in this)
			{
				elem.Add(action.Save(action.GetType().Name));
			}
			return elem;
		}

		#endregion

		/// <summary>
		/// The clones are tied to parent through the constructor, because InsertItem sets each
		/// clone's Table.
		/// </summary>
		public ActionCollection Clone(Table parent)
		{
			return new ActionCollection(parent, this.Select(item => item.Clone()));
		}
	}
}
