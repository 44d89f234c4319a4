/*
 * Base for filter conditions applied to a column. Subclasses must supply display text, cloning,
 * equality and documentation. They may override XML reading and saving, parameter collection,
 * validation and type checks, which here do nothing or accept every column type. Assigning Column
 * calls HandleColumnChange, so a subclass can retype its values through GetValueDataTypeForColumn.
 * Create builds a subclass from its type name by reflection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

using Morph.DataServices;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Exceptions;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

public abstract class ConditionBase : IXmlPersistable
{
    /// <summary>
    /// The shown subclasses return this from Warning when their value data type is DateTime.
    /// </summary>
    public const string DateTimeRoundingWarning = "For this operation fractions of milliseconds (if any) will be rounded up to milliseconds which can potentially lead to including more rows into the query result.";

    private ConditionColumn columnField;

    public abstract string DisplayName { get; }

    public abstract ConditionBase Clone ();
    
    public abstract bool Equals (ConditionBase other); 

    public abstract void GenerateDocumentation (StringBuilder sb, bool isNegated);

    public ConditionBase ()
    {
    }

    // Begin: IXmlPersistable
    public virtual void Read (XElement data)
    {
    }

    /// <summary>
    /// Subclasses call this first and then add their own attributes and children, so the caller
    /// chooses the element name.
    /// </summary>
    public virtual XElement Save (string name)
    {
        return new XElement(name);
    }
    // End: IXmlPersistable

    public virtual void CollectParameterNames (List<string> names)
    {
    }

    public virtual void Validate (ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
    {
    }

    public virtual void HandleColumnChange ()
    {
    }

    public ConditionColumn Column
    {
        get
        {
            return this.columnField;
        }
        set
        {
            // The field is stored before the hook runs, so HandleColumnChange already sees the new
            // column through Column.
            this.columnField = value;
            HandleColumnChange();
        }
    }

    public virtual bool IsAppropriate (DbColumnType type)
    {
        return true;
    }

    public virtual bool IsCompatible (DbColumnType type)
    {
        return true;
    }

    public virtual ConditionValueDataType ValueDataType
    {
        get
        {
            return ConditionValueDataType.Unknown;
        }
        set
        {
        }
    }

    protected ConditionValueDataType GetValueDataTypeForColumn ()
    {
        // Gives Unknown while no column is assigned.
        if (this.columnField == null)
            return ConditionValueDataType.Unknown;

        return GetValueDataTypeForColumnType(this.columnField.Type);
    }

    public static ConditionBase Create (string typeName)
    {
        // The name is resolved inside this assembly and namespace, so "ConditionBetween" becomes
        // Morph.CSContracts.Conditions.ConditionBetween. The target needs a public parameterless
        // constructor.
        return (ConditionBase)Activator.CreateInstance(typeof(ConditionBase).Assembly.GetName().Name, typeof(ConditionBase).Namespace + "." + typeName).Unwrap();
    }

    public string DisplayNameWithColumn
    {
        get
        {
            // Uses the column's display name, falls back to its Name passed through ColumnName(),
            // and uses the bare condition text when there is no column. For example, display name
            // Price and condition text T give "Price T".
            if (this.columnField != null)
            {
                if (string.IsNullOrEmpty(this.columnField.DisplayName))
                    return this.columnField.Name.ColumnName() + " " + DisplayName;

                return this.columnField.DisplayName + " " + DisplayName;
            }

            return DisplayName;
        }
    }

    public static ConditionValueDataType GetValueDataTypeForColumnType (DbColumnType dbColumnType)
    {
        switch (dbColumnType)
        {
            case DbColumnType.Unknown:
            // Boolean gets no value data type of its own and is treated like Unknown.
            case DbColumnType.Boolean:
                return ConditionValueDataType.Unknown;
            case DbColumnType.Text:
                return ConditionValueDataType.Text;
            case DbColumnType.Number:
                return ConditionValueDataType.Number;
            case DbColumnType.Date:
                return ConditionValueDataType.Date;
            case DbColumnType.DateTime:
                return ConditionValueDataType.DateTime;
            case DbColumnType.UUID:
                return ConditionValueDataType.UUID;
            // Any type not listed, DbColumnType.Other included, throws here. Callers such as the
            // subclasses' HandleColumnChange therefore rule out Other before asking for a mapping.
            default:
                throw new SystemFailureException ($"Unrecognized value DbColumnType {dbColumnType}");
        }
    }

    /// <summary>
    /// Empty by default; a subclass overrides it to return a message such as
    /// DateTimeRoundingWarning.
    /// </summary>
    public virtual string Warning => string.Empty;

    public virtual bool HasMultipleValues => false;
}
