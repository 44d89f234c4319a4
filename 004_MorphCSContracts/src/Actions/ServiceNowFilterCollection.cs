/*
 * Holds an ordered list of ServiceNow filters that is persisted under the element name
 * ServiceNowFilterCollection, validated item by item and cloned by cloning each filter.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
namespace Morph.CSContracts.Actions
{
	public class ServiceNowFilterCollection : XmlPersistableCollection<ServiceNowFilter>
	{
		protected override string ElementName => "ServiceNowFilterCollection";
		public ServiceNowFilterCollection()
		{
		}
		public ServiceNowFilterCollection(IEnumerable<ServiceNowFilter> items)
		{
			AddRange(items);
		}
		/// <summary>
		/// Raises a Reset change so bound views redraw after items were edited in place.
		/// </summary>
		public void Refresh()
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
		public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset mds)
		{
			// Every item reports into the same res, so errors from all filters are collected in
			// list order.
			foreach (ServiceNowFilter item in this)
			{
				item.ValidateProperties(res, parameters, mds);
			}
		}
		public ServiceNowFilterCollection Clone()
		{
			// Each filter is cloned, though through ServiceNowFilter.Clone the clones still share
			// their Fields lists with the originals.
			return new ServiceNowFilterCollection(this.Select((ServiceNowFilter x) => x.Clone()));
		}
	}
}
