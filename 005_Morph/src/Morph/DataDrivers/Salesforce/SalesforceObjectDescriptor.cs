/*
 * Holds the schema learned about one Salesforce object: its API name, every field name, the fields
 * whose type maps to a known primitive, and its parent and child relationships. The collections
 * start empty and are exposed as the same mutable instances. A builder such as the explorer's JSON
 * conversion therefore fills them after construction.
 */
using System.Collections.Generic;


namespace Morph.DataDrivers.Salesforce
{
  public class SalesforceObjectDescriptor
  {
    private readonly string qualifiedApiName;
    private readonly List<string> fieldNames = new List<string>();
    /// <summary>
    /// Only fields whose reported type matched a FieldType member are keyed here, so it can hold
    /// fewer entries than fieldNames.
    /// </summary>
    private readonly Dictionary<string, FieldType> knownFieldTypes = new Dictionary<string, FieldType>();
    private readonly List<SoqlRelationship> parentRelationships = new List<SoqlRelationship>();
    private readonly List<SoqlRelationship> childRelationships = new List<SoqlRelationship>();


    /// <summary>
    /// Each member's EnumMember value is the type string from object metadata; lookups ignore case,
    /// so "id" and "ID" both map to SfID.
    /// </summary>
    public enum FieldType
    {
      /// <summary>
      /// See https://developer.salesforce.com/docs/atlas.en-us.api.meta/api/primitive_data_types.htm
      /// </summary>
      [System.Runtime.Serialization.EnumMember(Value = "string")]
      SfString,
      [System.Runtime.Serialization.EnumMember(Value = "boolean")]
      SfBoolean,
      [System.Runtime.Serialization.EnumMember(Value = "int")]
      SfInt,
      [System.Runtime.Serialization.EnumMember(Value = "double")]
      SfDouble,
      [System.Runtime.Serialization.EnumMember(Value = "date")]
      SfDate,
      [System.Runtime.Serialization.EnumMember(Value = "datetime")]
      SfDatetime,
      [System.Runtime.Serialization.EnumMember(Value = "base64")]
      SfBase64,
      [System.Runtime.Serialization.EnumMember(Value = "ID")]
      SfID,
      [System.Runtime.Serialization.EnumMember(Value = "reference")]
      SfReference,
      [System.Runtime.Serialization.EnumMember(Value = "currency")]
      SfCurrency,
      [System.Runtime.Serialization.EnumMember(Value = "textarea")]
      SfTextarea,
      [System.Runtime.Serialization.EnumMember(Value = "percent")]
      SfPercent,
      [System.Runtime.Serialization.EnumMember(Value = "phone")]
      SfPhone,
      [System.Runtime.Serialization.EnumMember(Value = "url")]
      SfUrl,
      [System.Runtime.Serialization.EnumMember(Value = "email")]
      SfEmail,
      [System.Runtime.Serialization.EnumMember(Value = "combobox")]
      SfCombobox,
      [System.Runtime.Serialization.EnumMember(Value = "picklist")]
      SfPicklist,
      [System.Runtime.Serialization.EnumMember(Value = "multipicklist")]
      SfMultipicklist,
      /// <summary>
      /// From https://developer.salesforce.com/docs/atlas.en-us.api.meta/api/compound_fields_location.htm
      /// </summary>
      [System.Runtime.Serialization.EnumMember(Value = "anyType")]
      SfAnyType,
      [System.Runtime.Serialization.EnumMember(Value = "location")]
      SfLocation
    }


    /// <summary>
    /// The name is stored as given, without validation, and cannot change afterwards.
    /// </summary>
    public SalesforceObjectDescriptor(string qualifiedApiName)
    {
      this.qualifiedApiName = qualifiedApiName;
    }


    public string QualifiedApiName
    {
      get { return this.qualifiedApiName; }
    }

    /// <summary>
    /// Returns the live list, not a copy; adding to it changes this descriptor.
    /// </summary>
    public List<string> FieldNames
    {
      get { return this.fieldNames; }
    }

    public Dictionary<string, FieldType> KnownFieldTypes
    {
      get { return this.knownFieldTypes; }
    }

    public List<SoqlRelationship> ParentRelationships
    {
      get { return this.parentRelationships; }
    }

    /// <summary>
    /// The explorer adds one entry here for each child relationship that names a related object,
    /// and each entry carries that relationship's field.
    /// </summary>
    public List<SoqlRelationship> ChildRelationships
    {
      get { return this.childRelationships; }
    }
  }
}
