using System;
using System.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Xml;
using System.Xml.Linq;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Actions
{
  /// <summary>
  /// Contains two TypifiedText objects defining name and value of an option.
  /// </summary>
  public class TypifiedTextPair : IXmlPersistable
  {
    public const string DefaultAttributeName1 = Strings.Item1;
    public const string DefaultAttributeName2 = Strings.Item2;
    public const string DefaultDisplayNameSeparator = Strings.Dash;

    string attributeName1 = DefaultAttributeName1;
    string attributeName2 = DefaultAttributeName2;
    string displayNameSeparator = DefaultDisplayNameSeparator;
    /// <summary>
    /// Both items start as empty Text items, so Item1 and Item2 are non-null until someone assigns
    /// null.
    /// </summary>
    TypifiedText item1 = new TypifiedText(TypifiedTextType.Text);
    TypifiedText item2 = new TypifiedText(TypifiedTextType.Text);
    
    /// <summary>
    /// Creates an instance with default attribute and element names.
    /// Attribute names represent the name and value of an option.
    /// They are Item1 and Item2 by default, but can be configured as well.
    /// </summary>
    public TypifiedTextPair() {}
    
    /// <summary>
    /// Creates an instance with custom attribute names.
    /// </summary>
    public TypifiedTextPair(string attributeName1, string attributeName2, string displayNameSeparator)
    {
      // Set through the properties, which store the values unchanged.
      AttributeName1 = attributeName1;
      AttributeName2 = attributeName2;
      DisplayNameSeparator = displayNameSeparator;
    }
    
    /// <summary>
    /// The element name used for item 1.
    /// </summary>
    public string AttributeName1
    {
      get { return attributeName1; }
      set { attributeName1 = value; }
    }

    /// <summary>
    /// The element name used for item 2.
    /// </summary>
    public string AttributeName2
    {
      get { return attributeName2; }
      set { attributeName2 = value; }
    }

    /// <summary>
    /// The string used to separate item 1 and 2 when the pair is showed on one line only (as display name).
    /// </summary>
    public string DisplayNameSeparator
    {
      get { return displayNameSeparator; }
      set { displayNameSeparator = value; }
    }
    
    /// <summary>
    /// The first option text.
    /// </summary>
    public TypifiedText Item1
    {
      get { return item1; }
      set { item1 = value; }
    }
    
    /// <summary>
    /// The second option text.
    /// </summary>
    public TypifiedText Item2
    {
      get { return item2; }
      set { item2 = value; }
    }

    /// <summary>
    /// Validates the value of this object and adds Error objects to the collection if it does not pass validation.
    /// </summary>
    public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset, string propertyName1, string propertyName2)
    {
      // The first item is validated as required and the second as optional.
      Item1.ValidateProperties(res, propertyName1, true, parameters, metaDataset);
      Item2.ValidateProperties(res, propertyName2, false, parameters, metaDataset);
    }

    /// <summary>
    /// Initializes this instance from the child elements of the XElement.
    /// Expects two child elements (one for each attribute name) at default or custom attribute name.
    /// </summary>
    public virtual void Read(XElement data)
    {
      // Looks up child elements by the current attribute names, which must therefore match those
      // used by Save before this is called.
      Item1.Read(data.Element(XmlConvert.EncodeLocalName(AttributeName1)));
      Item2.Read(data.Element(XmlConvert.EncodeLocalName(AttributeName2)));
    }

    /// <summary>
    /// Returns an XElement representation of the object's value.
    /// Creates two child elements for the two options.
    /// </summary>
    public virtual XElement Save(string name)
    {
      // Despite their names, the attribute names become child element names here.
      return new XElement(name,
        Item1.Save(XmlConvert.EncodeLocalName(AttributeName1)),
        Item2.Save(XmlConvert.EncodeLocalName(AttributeName2)));
    }

    /// <summary>
    /// Returns an exact copy of this instance.
    /// </summary>
    public TypifiedTextPair Clone()
    {
      // Names and separator are copied along with cloned items, so the copy reads and saves under
      // the same names.
      return new TypifiedTextPair
        {
          AttributeName1 = AttributeName1,
          AttributeName2 = AttributeName2,
          DisplayNameSeparator = DisplayNameSeparator,
          Item1 = Item1.Clone(),
          Item2 = Item2.Clone()
        };
    }

    /// <summary>
    /// Use this text instead of ToString function in situations where it would be better to have a short display name (e.g. in ToString).
    /// </summary>
    public string DisplayName
    {
      get { 
    		// Returns an empty string if either item is null, or if both render as empty.
    		if ((Item1 != null) && (Item2 != null))
    		{
    			string name = Item1.ToString(string.Empty, Strings.And, false);
    			string value = Item2.ToString(string.Empty, Strings.And, false);
  
    			if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(value))
    				return string.Empty;
    				
    			// When only one side is empty, it is replaced by Strings.DoubleQuote so the
    			// separator never stands alone. For example, a name of Region with an empty value
    			// shows Region, the separator, then that placeholder.
    			if (string.IsNullOrEmpty(name))
    				name = Strings.DoubleQuote;
    			else if (string.IsNullOrEmpty(value))
    				value = Strings.DoubleQuote;
    				
    			return $"{name} {DisplayNameSeparator} {value}";
    		}

        return string.Empty;
      }
    }
  }
}
