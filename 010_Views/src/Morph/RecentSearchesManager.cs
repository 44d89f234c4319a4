/*
 * Keeps a newest-first list of action searches that is loaded from and saved back to the global
 * configuration. Add moves a repeated search to the front, keeps at most five entries and saves
 * after each change, and Instance creates one shared manager on first use.
 */
using Morph.CSContracts.FindActions;
using Morph.CSContracts.Util;

namespace Morph
{
	internal class RecentSearchesManager
	{
		public ActionSearchCollection Items { get; private set; } = new ActionSearchCollection();

		private const int MaxCount = 5;
		private static RecentSearchesManager _instance;

		public RecentSearchesManager()
		{
			ReadItems();
		}

		public void Add(ActionSearch item)
		{
			ActionSearch equalItem = Items.FindEqual(item);
			if (equalItem != null)
			{
				int index = Items.IndexOf(equalItem);
				if (index == 0)
				{
					return;
				}

				if (index > 0)
				{
					Items.RemoveAt(index);
				}
			}

			Items.Insert(0, item);
			// Only one item was inserted, so removing the last entry is enough to get back to
			// five; for example, six entries lose the oldest one at index 5.
			if ((Items.Count) > MaxCount)
			{
				Items.RemoveAt(Items.Count - 1);
			}

			SaveItems();
		}

		public bool HasItems => !CollectionUtil.IsListNullOrEmpty(Items);

		private void ReadItems()
		{
			Items = Global.Configuration.RecentActionSearches ?? new ActionSearchCollection();
		}

		private void SaveItems()
		{
			Global.Configuration.RecentActionSearches = Items;
			Global.SaveConfiguration();
		}

		public static RecentSearchesManager Instance => _instance ?? (_instance = new RecentSearchesManager());
	}
}
