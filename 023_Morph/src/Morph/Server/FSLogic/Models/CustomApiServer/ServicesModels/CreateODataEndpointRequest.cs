/*
 * Holds the fields of a client request to create a custom OData endpoint, and gives it structural
 * equality, hashing, ordering and text formatting over its five fields. The endpoint name, URL
 * path and state are F# options, so an absent value is None; the data file path and columns are
 * plain references. Equality and hashing cover the same five fields, so a field added to one must
 * be added to the other, or equal requests could hash differently. Ordering is handed to a
 * comparer in App.Connectors.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using App.Connectors;

namespace Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels
{
  using ComparisonHelpers = App.Connectors;

  /// <summary>
  /// The CreateODataEndpointRequest model is the API model for
  /// custom OData API endpoint creation requests coming in from clients.
  /// The Columns argument is an array of OData (scheduler) models that
  /// are passed through as is.
  ///
  /// Make sure to use OData Column models rather than row ViewModels!
  /// The request always expects an array of columns.
  /// </summary>
  [Serializable]
  public sealed class CreateODataEndpointRequest :
    IEquatable<CreateODataEndpointRequest>,
    IStructuralEquatable,
    IComparable<CreateODataEndpointRequest>,
    IComparable,
    IStructuralComparable,
    ICreateEndpointRequest
  {
    internal FSharpOption<string> endpointName;
    internal FSharpOption<string> urlPath;
    internal string dataFilePath;
    internal ODataColumn[] columns;
    internal FSharpOption<CustomApiEndpointToggle> state;

    public CreateODataEndpointRequest(
      FSharpOption<string> endpointName,
      FSharpOption<string> urlPath,
      string dataFilePath,
      ODataColumn[] columns,
      FSharpOption<CustomApiEndpointToggle> state)
    {
      this.endpointName = endpointName;
      this.urlPath = urlPath;
      this.dataFilePath = dataFilePath;
      this.columns = columns;
      this.state = state;
    }

    public FSharpOption<string> EndpointName => endpointName;
    public FSharpOption<string> UrlPath => urlPath;
    public string DataFilePath => dataFilePath;
    public ODataColumn[] Columns => columns;
    public FSharpOption<CustomApiEndpointToggle> State => state;

    /// <summary>
    /// These explicit interface members return the same fields as the public properties, so a
    /// caller holding the ICreateEndpointRequest view sees identical values.
    /// </summary>
    FSharpOption<string> ICreateEndpointRequest.EndpointName => endpointName;
    FSharpOption<string> ICreateEndpointRequest.UrlPath => urlPath;
    FSharpOption<CustomApiEndpointToggle> ICreateEndpointRequest.State => state;

    public override string ToString()
    {
      // The F# %+A structured format prints the object's field values rather than only its type
      // name.
      var format = new PrintfFormat<FSharpFunc<CreateODataEndpointRequest, string>, Unit, string, string, CreateODataEndpointRequest>("%+A");
      return ExtraTopLevelOperators
        .PrintFormatToString<FSharpFunc<CreateODataEndpointRequest, string>>(format)
        .Invoke(this);
    }

    public int CompareTo(CreateODataEndpointRequest obj)
    {
      // A non-null request sorts after null, so comparing against null returns 1.
      if (obj == null)
      {
        return 1;
      }
      return ComparisonHelpers.ODataEndpointRequestComparer.CompareCreateRequests(this, obj, null);
    }

    public int CompareTo(object obj)
    {
      // An argument that is not a CreateODataEndpointRequest throws InvalidCastException here. A
      // null argument casts to null and returns 1 through the typed overload.
      return CompareTo((CreateODataEndpointRequest)obj);
    }

    public int CompareTo(object obj, IComparer comp)
    {
      // Same cast rule as the untyped CompareTo above, but the given comparer is passed on to the
      // field comparison.
      var other = (CreateODataEndpointRequest)obj;
      if (other == null)
      {
        return 1;
      }
      return ComparisonHelpers.ODataEndpointRequestComparer.CompareCreateRequestsWithComparer(comp, this, other, null);
    }

    public int GetHashCode(IEqualityComparer comp)
    {
      int hash = 0;
      // Mixes each field hash into the running value and wraps on overflow. For example, from 0
      // with a field hash of 5, both shifts give 0, so the result is -1640531527 + 5.
      int Combine(int current, int fieldHash) =>
        -1640531527 + (fieldHash + ((current << 6) + (current >> 2)));

      // Fields are mixed in a fixed order, and that order changes the result, so reordering these
      // lines changes every hash.
      hash = Combine(hash, HashCompare.GenericHashWithComparerIntrinsic(comp, state));
      hash = Combine(hash, HashCompare.GenericHashWithComparerIntrinsic(comp, columns));
      // The path is hashed with its own GetHashCode and ignores comp, matching the string.Equals
      // used for it in both Equals overloads.
      hash = Combine(hash, dataFilePath == null ? 0 : dataFilePath.GetHashCode());
      hash = Combine(hash, HashCompare.GenericHashWithComparerIntrinsic(comp, urlPath));
      hash = Combine(hash, HashCompare.GenericHashWithComparerIntrinsic(comp, endpointName));
      return hash;
    }

    public override int GetHashCode()
    {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public bool Equals(CreateODataEndpointRequest obj, IEqualityComparer comp)
    {
      if (obj == null)
      {
        return false;
      }
      // Comparison stops at the first field that differs.
      return HashCompare.GenericEqualityWithComparerIntrinsic(comp, endpointName, obj.endpointName)
        && HashCompare.GenericEqualityWithComparerIntrinsic(comp, urlPath, obj.urlPath)
        && string.Equals(dataFilePath, obj.dataFilePath)
        && HashCompare.GenericEqualityWithComparerIntrinsic(comp, columns, obj.columns)
        && HashCompare.GenericEqualityWithComparerIntrinsic(comp, state, obj.state);
    }

    public bool Equals(object obj, IEqualityComparer comp)
    {
      var other = obj as CreateODataEndpointRequest;
      // Any non-request object, including null, is unequal.
      return other != null && Equals(other, comp);
    }

    public bool Equals(CreateODataEndpointRequest obj)
    {
      if (obj == null)
      {
        return false;
      }
      // Uses F#'s comparer-free equivalence-relation equality for the option and array fields,
      // while the path is still compared with string.Equals.
      return HashCompare.GenericEqualityERIntrinsic(endpointName, obj.endpointName)
        && HashCompare.GenericEqualityERIntrinsic(urlPath, obj.urlPath)
        && string.Equals(dataFilePath, obj.dataFilePath)
        && HashCompare.GenericEqualityERIntrinsic(columns, obj.columns)
        && HashCompare.GenericEqualityERIntrinsic(state, obj.state);
    }

    public override bool Equals(object obj)
    {
      var other = obj as CreateODataEndpointRequest;
      return other != null && Equals(other);
    }
  }
}
