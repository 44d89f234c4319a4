/*
 * Models one named sheet inside a Module. It owns a collection of model objects and a collection
 * of report objects, plus optional placement and size. Loading happens in two passes: Read fills
 * values from XML, then ReadReferences resolves links once everything is loaded. Save writes the
 * same attributes and child elements that Read expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Reporting;
using Morph.CSContracts.Util;

namespace Morph.CSContracts
{
  public class Tab : IXmlPersistable
  {
    public Tab()
    {
      // Both collections are given this tab as owner. A tab therefore starts with empty but
      // non-null collections, which the other members rely on.
      ModelObjects = new ModelObjectCollection(this);
      ReportObjects = new ReportObjectCollection(this);
    }

    public Tab(string name)
      : this()
    {
      Name = name;
    }

    private string name = string.Empty;
    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    private ModelObjectCollection modelObjects;
    public ModelObjectCollection ModelObjects
    {
      get { return modelObjects; }
      set { modelObjects = value; }
    }

    private ReportObjectCollection reportObjects;
    public virtual ReportObjectCollection ReportObjects
    {
      get { return reportObjects; }
      set { reportObjects = value; }
    }

    private bool includeInReport = true;
    public bool IncludeInReport
    {
      get { return includeInReport; }
      set { includeInReport = value; }
    }

    /// <summary>
    /// Layout values are held as double but persisted as int. Save truncates them, so 12.7 is
    /// written as 12.
    /// </summary>
    private double? left;
    public double? Left
    {
      get { return left; }
      set { left = value; }
    }

    private double? top;
    public double? Top
    {
      get { return top; }
      set { top = value; }
    }

    private double? width;
    public double? Width
    {
      get { return width; }
      set { width = value; }
    }

    private double? height;
    public double? Height
    {
      get { return height; }
      set { height = value; }
    }

    private Module module;
    public Module Module
    {
      get { return module; }
      set { module = value; }
    }

    public bool HasModelObjects
    {
      get { return ModelObjects.Any(); }
    }

    /// <summary>
    /// A new list is built on each read. Adding to it does not change ModelObjects.
    /// </summary>
    public List<Table> Tables
    {
      get { return ModelObjects.OfType<Table>().ToList(); }
    }

    public List<Chart> Charts
    {
      get { return ModelObjects.OfType<Chart>().ToList(); }
    }

    public IEnumerable<ReportModelObject> ReportModelObjects
    {
      get { return ReportObjects.OfType<ReportModelObject>(); }
    }

    /// <summary>
    /// Flattens the actions of every model object in collection order. The list is rebuilt on each
    /// access.
    /// </summary>
    public List<ActionBase> Actions
    {
      get
      {
        var allActions = new List<ActionBase>();
        foreach (var modelObject in ModelObjects)
        {
          allActions.AddRange(modelObject.Actions);
        }

        return allActions;
      }
    }

    public Project Project
    {
      // Yields null while the tab has no Module.
      get { return Module?.Project; }
    }
    # region load/save functions
    public void Read(XElement data)
    {
      // The Name attribute is required; if it is absent, .Value throws NullReferenceException.
      // ReportObjects is optional and is skipped when its element is missing.
      Name = data.Attribute("Name").Value;
      ModelObjects.Read(data.Element("ModelObjects"));
      if (data.Element("ReportObjects") != null)
      {
        ReportObjects.Read(data.Element("ReportObjects"));
      }
      
      // IncludeInReport defaults to true when the attribute is absent. The four layout attributes
      // stay null when absent.
      IncludeInReport = Morph.CSContracts.Util.XmlUtil.GetXAttributeBoolValue(data, "IncludeInReport",true);
      Left = Morph.CSContracts.Util.XmlUtil.GetXAttributeNullableIntValue(data, "Left");
      Top = Morph.CSContracts.Util.XmlUtil.GetXAttributeNullableIntValue(data, "Top");
      Width = Morph.CSContracts.Util.XmlUtil.GetXAttributeNullableIntValue(data, "Width"); 
      Height = Morph.CSContracts.Util.XmlUtil.GetXAttributeNullableIntValue(data, "Height"); 
    }

    /// <summary>
    /// Must run after Read has been applied to every object that may be referenced.
    /// </summary>
    public void ReadReferences()
    {
      ModelObjects.ReadReferences();
      ReportObjects.ReadReferences();

      foreach (var reportObject in ReportObjects)
      {
        // A report entry that points at a model object flagged IsReportObjectRemoved stops the
        // load with an exception.
        if ((reportObject is ReportModelObject) && ((ReportModelObject)reportObject).ModelObject.IsReportObjectRemoved)
          throw new Exception("There was a reportable model object that has been deleted"); 
      }
    }

    public XElement Save(string name)
    {
      var XElement = new XElement(name,
        new XAttribute("Name", Name),
        ModelObjects.Save("ModelObjects"),
        ReportObjects.Save("ReportObjects"),
        new XAttribute("IncludeInReport", IncludeInReport));

      // Layout attributes are written only when set. Read then returns them as null, so a round
      // trip keeps them unset.
      if (Left.HasValue)
      {
        XElement.Add(new XAttribute("Left", (int)Left.Value));
      }
      if (Top.HasValue)
      {
        XElement.Add(new XAttribute("Top", (int)Top.Value));
      }
      if (Width.HasValue)
      {
        XElement.Add(new XAttribute("Width", (int)Width.Value));
      }
      if (Height.HasValue)
      {
        XElement.Add(new XAttribute("Height", (int)Height.Value));
      }
      return XElement;
    }

    #endregion

    public Tab Clone()
    {
      // Only Name and the model objects are copied. The copy has empty report objects,
      // IncludeInReport set to true, null layout, and no Module until a TabCollection inserts it.
      var newTab = new Tab { Name = Name };
      newTab.ModelObjects = ModelObjects.Clone(newTab);
      return newTab;
    }
  }
}
