/*
 * Describes the column a condition targets: its name, display name, type, native type, whether it
 * is an expression, and whether it is missing from the dataset or unavailable. Only the name and
 * the expression flag go to and from XML; everything else is set through constructors or
 * properties. TypeName turns these flags into the text shown for the column's type. IsSelected is
 * the only property that raises PropertyChanged.
 */
using System;
using System.Xml.Linq;
using System.ComponentModel;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Filters;
using Morph.CSContracts.Util;
using Morph.CSContracts.WpfWrapper;

namespace Morph.CSContracts.Conditions;

public class ConditionColumn : INotifyPropertyChanged, IWpfBoundModel
{
    /// <summary>
    /// String fields start empty rather than null, so TypeName and Save can test them without null
    /// checks until a caller assigns null.
    /// </summary>
    private string nameField = string.Empty;
    private bool isExpressionField;
    private string expressionField = string.Empty;
    private DbColumnType typeField;
    private bool isMissingField;
    private string nativeTypeField = string.Empty;
    private WpfExtensionData wpfExtensionDataField = new WpfExtensionData();

    private string displayNameField = string.Empty;

    private bool isUnavailableField;
    private string unavailableMessageField = string.Empty;

    public ConditionColumn ()
    {
    }

    /// <summary>
    /// Builds a dataset column. IsExpression stays false and Expression stays empty.
    /// </summary>
    public ConditionColumn (string name, string displayName, DbColumnType type, bool isMissing, string nativeType)
    {
        Name = name;
        DisplayName = displayName;
        Type = type;
        IsMissing = isMissing;
        NativeType = nativeType;
    }

    /// <summary>
    /// Builds an expression column. IsExpression is forced to true, and IsMissing and NativeType
    /// keep their defaults.
    /// </summary>
    public ConditionColumn (string name, string displayName, string expression, DbColumnType type)
    {
        Name = name;
        DisplayName = displayName;
        Type = type;
        Expression = expression;
        IsExpression = true;
    }
    
    public string Name
    {
        get
        {
            return this.nameField;
        }
        set
        {
            this.nameField = value;
        }
    }

    public bool IsExpression
    {
        get
        {
            return this.isExpressionField;
        }
        set
        {
            this.isExpressionField = value;
        }
    }

    public DbColumnType Type
    {
        get
        {
            return this.typeField;
        }
        set
        {
            this.typeField = value;
        }
    }

    public bool IsMissing
    {
        get
        {
            return this.isMissingField;
        }
        set
        {
            this.isMissingField = value;
        }
    }

    public string NativeType
    {
        get
        {
            return this.nativeTypeField;
        }
        set
        {
            this.nativeTypeField = value;
        }
    }

    public WpfExtensionData WpfExtensionData
    {
        get
        {
            return this.wpfExtensionDataField;
        }
        set
        {
            this.wpfExtensionDataField = value;
        }
    }

    public string Expression
    {
        get
        {
            return this.expressionField;
        }
        set
        {
            this.expressionField = value;
        }
    }

    /// <summary>
    /// Sets only name, type and expression flag; DisplayName stays empty, so DisplayNameWithColumn
    /// falls back to the name.
    /// </summary>
    public static ConditionColumn CreateModel (string name, DbColumnType type, bool isExpression)
    {
        return new ConditionColumn
        {
            Name = name,
            Type = type,
            IsExpression = isExpression
        };
    }

    public string DisplayName
    {
        get
        {
            return this.displayNameField;
        }
        set
        {
            this.displayNameField = value;
        }
    }

    public string TypeName
    {
        get
        {
            // Missing wins over unavailable, which wins over the type text. A column that is both
            // missing and unavailable shows "Not found in the dataset".
            if (IsMissing)
                return "Not found in the dataset";

            if (IsUnavailable)
            {
                if (!string.IsNullOrEmpty(UnavailableMessage))
                    return UnavailableMessage;

                return "Unavailable";
            }

            // The type's enum description is followed by the native type wrapped by InParentheses,
            // when a native type is set.
            string t = EnumUtil.GetEnumDescription(Type);

            if (!string.IsNullOrEmpty(NativeType))
                t += " " + NativeType.InParentheses();

            return t;
        }
    }

    public bool IsUnavailable
    {
        get
        {
            return this.isUnavailableField;
        }
        set
        {
            this.isUnavailableField = value;
        }
    }

    public string UnavailableMessage
    {
        get
        {
            return this.unavailableMessageField;
        }
        set
        {
            this.unavailableMessageField = value;
        }
    }

    /// <summary>
    /// Only Name and IsExpression are restored. Type, display name, native type and the missing or
    /// unavailable flags keep whatever values they had before.
    /// </summary>
    public void Read (XElement data)
    {
        this.Name = data.GetXAttributeValue("Name", true, false);
        this.IsExpression = data.GetXAttributeBoolValue("IsExpression", false);
    }

    public XElement Save (string name)
    {
        XElement e = new XElement(name);
        // Name is written only when not empty. IsExpression is written only when true, and Read
        // defaults it to false, so a save then read keeps the flag.
        e.AddStringAttributeIfNotEmpty("Name", this.Name, false);
        if (this.IsExpression)
            e.Add(XmlUtil.CreateAttribute("IsExpression", this.IsExpression));
        return e;
    }

    public void Validate (ErrorCollection res)
    {
        // Only the name is checked; type and expression are not validated here.
        ValidationUtil.ValidateRequiredStringProperty(res, this.Name, "Column Name", false);
    }

    public ConditionColumn Clone ()
    {
        // WpfExtensionData and IsSelected are not copied, so the clone gets a fresh extension
        // object and starts unselected.
        return new ConditionColumn()
        {
            Name = this.Name,
            DisplayName = this.DisplayName,
            Type = this.Type,
            IsMissing = this.IsMissing,
            IsExpression = this.IsExpression,
            NativeType = this.NativeType,
            Expression = this.Expression,
            IsUnavailable = this.IsUnavailable,
            UnavailableMessage = this.UnavailableMessage
        };
    }

    /// <summary>
    /// Compares the name and the three flags only; type, display name, native type and expression
    /// text are ignored. This is an overload, not an override of object.Equals.
    /// </summary>
    public bool Equals (ConditionColumn other)
    {
        if (other == null)
            return false;
        return this.Name == other.Name && IsMissing == other.IsMissing && IsUnavailable == other.IsUnavailable && IsExpression == other.IsExpression;
    }

    public bool IsSelected
    {
        get
        {
            return this.isSelectedField;
        }
        set
        {
            // Raises PropertyChanged only when the value actually changes, so repeated assignments
            // stay silent.
            if (this.isSelectedField == value) return;
            this.isSelectedField = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    private bool isSelectedField;

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// The null-conditional call skips raising when nobody is subscribed.
    /// </summary>
    protected virtual void OnPropertyChanged (PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);
    protected void OnPropertyChanged (string propertyName) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
}
