/*
 * Holds a list of saved facet states and converts it to and from XML. ReadFromCollection picks a
 * concrete state type from each FacetSavedState element's factoryTag and lets it read itself; Save
 * and SaveAsCollection ask each state to write its own element, in list order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Facets;

public class FacetCollectionState
{
	public FacetCollectionState() { }

	public FacetCollectionState(List<FacetSavedStateBase> states)
	{
		mSavedFacetStates = states;
	}

	public List<FacetSavedStateBase> SavedFacetStates => mSavedFacetStates;

	public static FacetCollectionState ReadFromCollection(IEnumerable<XElement> elements, bool withData = false)
	{
		var profileFacetCollectionState = new FacetCollectionState();
		if (elements == null)
		{
			return profileFacetCollectionState;
		}
		foreach (var e in elements)
		{
			// Elements with any other name are ignored.
			if (e.Name != "FacetSavedState")
			{
				continue;
			}
			var factoryTag = XmlUtil.GetXAttributeValue(e, "factoryTag", string.Empty);
			FacetSavedStateBase state = null;
			switch (factoryTag)
			{
				case "PROFILER":
					state = new ProfilerSavedState();
					break;
				case "THRESHOLDS":
					state = new ThresholdsSavedState();
					break;
				case "BASIC":
					state = new BasicFilterSavedState();
					break;
				case "TIME_PERIODS":
					state = new TimePeriodsSavedState();
					break;
				case "TEXT_LENGTH":
					state = new TextLengthSavedState();
					break;
				case "REGEX":
					state = new RegexSavedState();
					break;
				// An unknown factoryTag skips the element: continue leaves the loop body before
				// the state is read or added.
				default:
					state = new BasicFilterSavedState();
					continue;
			}
			if (state != null)
			{
				state.Read(e, withData);
				profileFacetCollectionState.mSavedFacetStates.Add(state);
			}
		}
		return profileFacetCollectionState;
	}

	public XElement Save(string name, bool saveSelectionState = false)
	{
		var root = new XElement(name);
		var elements = SaveAsCollection(name, saveSelectionState);
		if (elements.Length != 0)
		{
			foreach (var e in elements)
			{
				root.Add(e);
			}
		}
		return root;
	}

	public XElement[] SaveAsCollection(string name, bool saveSelectionState = false)
	{
		var withData = saveSelectionState;
		var isHeavy = false;
		foreach (var item in mSavedFacetStates)
		{
			// Parallel saving is chosen only when selection data is written and at least one state
			// reports heavy serialization.
			if (withData && item.SerializationIsHeavy)
			{
				isHeavy = true;
			}
		}
		if (isHeavy)
		{
			// AsOrdered keeps the output in list order, so the parallel path yields the same
			// element order as the sequential one.
			return mSavedFacetStates.AsParallel().AsOrdered().Select(item => item.Save(withData)).ToArray();
		}
		return mSavedFacetStates.Select(item => item.Save(withData)).ToArray();
	}

	private List<FacetSavedStateBase> mSavedFacetStates = new();
}
