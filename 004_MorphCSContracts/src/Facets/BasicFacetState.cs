namespace Morph.CSContracts.Facets
{
	/// <summary>
	/// Command object for state of this facet view
	/// </summary>
	public struct BasicFacetState
	{
		/// <summary>
		/// Number of values of the facet view, after filtering, if any, has been applied
		/// </summary>
		public int Length;
		/// <summary>
		/// Number of values of the facet view, before filtering, if any, has been applied
		/// </summary>
		public int UnfilteredLength;
		/// <summary>
		/// Number of selected values, after filtering has been applied
		/// </summary>
		public int AppliedSelectedCount;
		/// <summary>
		/// Order in which values are sorted
		/// </summary>
		public SortOrderWithNone SortOrder;
		/// <summary>
		/// Mode in which sorting should operate
		/// </summary>
		public FilterSortColumn SortMode;
		/// <summary>
		/// True if the state of the facet view changed, false otherwise
		/// </summary>
		public bool Changed;
		/// <summary>
		/// True if all values of the dataset are unique, false otherwise
		/// </summary>
		public bool AllValuesUnique;

		/// <summary>
		/// Every field is printed as name: value, comma-separated, in declaration order. A default
		/// struct has zero counts, false flags and default enum values.
		/// </summary>
		public override string ToString()
		{
			return /*>alr*/$"{nameof(Length)}: {Length}, {nameof(UnfilteredLength)}: {UnfilteredLength}, {nameof(AppliedSelectedCount)}: {AppliedSelectedCount}, {nameof(SortOrder)}: {SortOrder}, {nameof(SortMode)}: {SortMode}, {nameof(Changed)}: {Changed}, {nameof(AllValuesUnique)}: {AllValuesUnique}"/*lar<*/;
		}
	}
}
