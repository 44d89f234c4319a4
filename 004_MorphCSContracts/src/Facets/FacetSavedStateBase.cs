/*
 * Base type for a facet's persisted state, written as one XML element per facet. Subclasses supply
 * their own metadata reading and writing and a selection state object. Read and Save run the
 * metadata step first and touch selection values only when asked. ReadItem picks the subclass from
 * the factoryTag attribute, which Save fills with Tag.
 */
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;
using System;
using System.Threading;
using System.Xml.Linq;

namespace Morph.CSContracts.Facets;

public abstract class FacetSavedStateBase
{
	internal abstract ISerializableSelectionState CreateSelectionState();
	internal abstract void SaveSpecificFieldMetadata(XElement data);
	internal abstract void SpecificRead(XElement data);
	internal abstract IFacetBackingField SpecificRestore(RestoreFacetArgs args, bool executeAsync, IFacetMemoryCache cache, CancellationToken cancellationToken);
	internal abstract void ApplySelection(ISerializableSelectionState selectionState);
	internal abstract FacetSavedStateBase SpecificClone();

	protected FacetSavedStateBase() { }

	public virtual string Tag
	{
		get
		{
			// The trailing SavedState is stripped from the type name, so ProfilerSavedState gives
			// Profiler, which ReadItem accepts.
			const string s = "SavedState";
			var tag = GetType().Name;
			if (tag.EndsWith(s))
			{
				return tag.Substring(0, tag.Length - s.Length);
			}
			return tag;
		}
	}
	public virtual bool SerializationIsHeavy => false;

	public static FacetSavedStateBase ReadItem(XElement el, bool withData)
	{
		if (el == null)
		{
			return null;
		}
		FacetSavedStateBase fectSavedState = null;
		var factoryTag = XmlUtil.GetXAttributeValue(el, "factoryTag", true, false);
		// A missing or empty tag yields null, while any other unknown tag falls back to
		// BasicFilterSavedState.
		if (string.IsNullOrEmpty(factoryTag))
		{
			return null;
		}
		switch (factoryTag)
		{
			case "PROFILER":
			case "Profiler":
				fectSavedState = new ProfilerSavedState();
				break;
			case "THRESHOLDS":
			case "Numeric thresholds":
				fectSavedState = new ThresholdsSavedState();
				break;
			case "BASIC":
				fectSavedState = new BasicFilterSavedState();
				break;
			case "TIME_PERIODS":
			case "TimePeriodsSavedState":
				fectSavedState = new TimePeriodsSavedState();
				break;
			case "TEXT_LENGTH":
			case "Text length":
				fectSavedState = new TextLengthSavedState();
				break;
			case "REGEX":
			case "Regex":
				fectSavedState = new RegexSavedState();
				break;
			default:
				fectSavedState = new BasicFilterSavedState();
				break;
		}
		if (fectSavedState != null)
		{
			fectSavedState.Read(el, withData);
			return fectSavedState;
		}
		return null;
	}

	public void Read(XElement data, bool withValues)
	{
		SpecificRead(data);
		// Selection values are read into the object CreateSelectionState returns.
		if (withValues)
		{
			CreateSelectionState().Read(data);
		}
	}

	public XElement Save(bool withValues)
	{
		var root = new XElement("FacetSavedState");
		XmlUtil.AddAttribute(root, "factoryTag", Tag);
		SaveSpecificFieldMetadata(root);
		if (withValues)
		{
			var s = CreateSelectionState();
			// A null selection state or a null saved element adds nothing, leaving only the
			// metadata.
			if (s != null)
			{
				var stateSave = s.Save();
				if (stateSave != null)
				{
					root.Add(stateSave);
				}
			}
		}
		return root;
	}
}
