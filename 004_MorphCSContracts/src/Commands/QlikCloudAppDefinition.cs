/*
 * Names a Qlik Cloud app in one of two ways, chosen by Type. List holds a fixed QlikCloudApp.
 * Parameter holds the name of a parameter whose value supplies the app name at run time. Each
 * method branches on Type and uses only the member that belongs to it. The other member is left as
 * it is in memory but is not saved, so it is lost after a save and read round trip.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands;

public class QlikCloudAppDefinition
{
    /// <summary>
    /// Holds the enum's default value until a setter or Read sets it. Read uses List when the
    /// attribute is missing.
    /// </summary>
    private QlikCloudAppDefinitionType type;

    /// <summary>
    /// Starts as an empty app, so List-type checks and descriptions work without a null test.
    /// </summary>
    private QlikCloudApp app = new QlikCloudApp();

    private string parameterName = string.Empty;

    public QlikCloudAppDefinitionType Type
    {
        get
        {
            return type;
        }
        set
        {
            type = value;
        }
    }

    public QlikCloudApp App
    {
        get
        {
            return app;
        }
        set
        {
            app = value;
        }
    }

    public string ParameterName
    {
        get
        {
            return parameterName;
        }
        set
        {
            parameterName = value;
        }
    }

    public QlikCloudAppDefinition()
    {
    }

    /// <summary>
    /// A List definition shows the app's FullName, space included. A Parameter definition shows the
    /// bare parameter name. Any other type gives an empty string.
    /// </summary>
    public string GetDescription()
    {
        switch (Type)
        {
            case QlikCloudAppDefinitionType.List:
                return ProtectedStrings.Get(14738064) + App.FullName;
            case QlikCloudAppDefinitionType.Parameter:
                return ProtectedStrings.Get(14738078) + ParameterName;
            default:
                return string.Empty;
        }
    }

    public bool IsEmpty
    {
        get
        {
            // Every type other than List is judged by ParameterName, even a type with no parameter
            // branch elsewhere.
            if (Type == QlikCloudAppDefinitionType.List)
            {
                return App.IsEmpty;
            }
            return string.IsNullOrEmpty(ParameterName);
        }
    }

    public void ValidateProperties(ErrorCollection res)
    {
        if (Type == QlikCloudAppDefinitionType.List)
        {
            App.ValidateProperties(res);
        }
        else if (Type == QlikCloudAppDefinitionType.Parameter)
        {
            // Only the active member is checked. Types other than List and Parameter add no
            // errors.
            ValidationUtil.ValidateRequiredStringProperty(res, ParameterName, ProtectedStrings.Get(14769753), required: false);
        }
    }

    public void CollectParameterNames(List<string> names)
    {
        if (Type == QlikCloudAppDefinitionType.Parameter)
        {
            // The name is added as stored, even when it is empty, and no check is made for
            // duplicates in the list.
            names.Add(ParameterName);
        }
    }

    public void Read(XElement data)
    {
        // Type is read first because it decides whether the child app element or the parameter
        // attribute is read. The member that is not read keeps its previous value.
        Type = XmlUtil.GetXAttributeEnumValue(data, ProtectedStrings.Get(14769692), QlikCloudAppDefinitionType.List);
        if (Type == QlikCloudAppDefinitionType.List)
        {
            App.Read(data.Element(ProtectedStrings.Get(14738118)));
        }
        else if (Type == QlikCloudAppDefinitionType.Parameter)
        {
            ParameterName = XmlUtil.GetXAttributeValue(data, ProtectedStrings.Get(14772774), returnEmptyStringIfNotFound: false);
        }
    }

    public XElement Save(string name)
    {
        // Type is always written. Only the member that matches it follows, as a child element for
        // List or an attribute for Parameter.
        XElement xElement = new XElement(name, XmlUtil.CreateAttribute(ProtectedStrings.Get(14769692), Type));
        switch (Type)
        {
            case QlikCloudAppDefinitionType.List:
                xElement.Add(App.Save(ProtectedStrings.Get(14738118)));
                break;
            case QlikCloudAppDefinitionType.Parameter:
                xElement.Add(XmlUtil.CreateAttribute(ProtectedStrings.Get(14772774), ParameterName));
                break;
        }
        return xElement;
    }

    /// <summary>
    /// Definitions of different types are never equal. For List, equality follows the app's Id. For
    /// any other type, it follows ParameterName.
    /// </summary>
    public bool Equals(QlikCloudAppDefinition other)
    {
        if (other == null || Type != other.Type)
        {
            return false;
        }
        if (Type == QlikCloudAppDefinitionType.List)
        {
            return App.Equals(other.App);
        }
        return ParameterName == other.ParameterName;
    }

    /// <summary>
    /// Returns the parameter's evaluated text when there is one, otherwise its evaluated value as a
    /// string. It returns null for List definitions and for parameters that are not evaluated. It
    /// throws when no parameter has the stored name.
    /// </summary>
    public string GetNameFromParameter(ParameterCollection parameters)
    {
        if (Type == QlikCloudAppDefinitionType.Parameter)
        {
            ParameterBase parameterBase = parameters.FindByName(ParameterName);
            if (parameterBase == null)
            {
                throw new Exception(ProtectedStrings.Get(14769789) + ParameterName);
            }
            if (parameterBase.IsEvaluatedText)
            {
                return parameterBase.EvaluatedTextValue;
            }
            if (parameterBase.IsEvaluated)
            {
                return parameterBase.EvaluatedValueToString();
            }
        }
        return null;
    }

    public QlikCloudAppDefinition Clone()
    {
        // The app is cloned, so the copy can be edited without changing this definition.
        return new QlikCloudAppDefinition
        {
            Type = Type,
            App = App.Clone(),
            ParameterName = ParameterName
        };
    }

    public override string ToString()
    {
        // Uses Name, not FullName, so the space is left out here, unlike in GetDescription.
        if (Type == QlikCloudAppDefinitionType.List)
        {
            return App.Name;
        }
        return ContractsUtil.ParameterName(ParameterName);
    }
}
