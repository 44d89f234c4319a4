namespace Morph.CSContracts.Filters;

using System;
using System.Xml.Linq;
using Util;

public abstract partial class FacetPresentationInfo
{
  /// <summary>Loads saved filter</summary>
  public abstract void Read(XElement data);

  /// <summary> Writes facet info to xml</summary>
  public abstract XElement Save(string name);

  protected FacetPresentationInfo()
  {
  }

  /// <summary>Creates a copy of this <see cref="FacetPresentationInfo"/></summary>
  public virtual FacetPresentationInfo? Clone()
  {
    // Returns null unless a derived type overrides it.
    return null;
  }

  public static FacetPresentationInfo? Create(string typeName)
  {
    try
    {
      // Instantiates the named type from the generated namespace and assembly.
      var x = (FacetPresentationInfo)Activator.CreateInstance(
        GeneratedAssemblyName,
        $"{GeneratedNamespace}.{typeName}")
        .Unwrap();

      return x;
    }
    catch (TypeLoadException)
    {
      // An unknown type name yields null. Other failures, such as a missing assembly, propagate.
      return null;
    }
  }
}
