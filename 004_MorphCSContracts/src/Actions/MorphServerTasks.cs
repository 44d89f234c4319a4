using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

/// <summary>
/// Describes a task on Morph Server.
/// </summary>
public class MorphServerTask
{
    public MorphServerTask() {}

    /// <summary>
    /// Tasks built this way always refer to a fixed task by Id (List type). The name and note are
    /// only used for display.
    /// </summary>
    public MorphServerTask(Guid id, string name, string note)
    {
        Id = id;
        Name = name;
        Note = note;
        Type = MorphServerTaskType.List;
    }

    /// <summary>
    /// Defaults to List, which is also the type Read assumes when the XML has no Type attribute.
    /// </summary>
    private MorphServerTaskType type = MorphServerTaskType.List;
    /// <summary>
    /// Gets or sets the task type.
    /// </summary>
    public MorphServerTaskType Type
    {
        get => type;
        set => type = value;
    }

    private Guid taskId;
    /// <summary>
    /// Gets or set the ID of the task to run.
    /// </summary>
    public Guid Id
    {
        get => taskId;
        set => taskId = value;
    }

    private string taskName = string.Empty;
    /// <summary>
    /// Gets or set the name of the task to run.
    /// </summary>
    public string Name
    {
        get => taskName;
        set => taskName = value;
    }

    /// <summary>
    /// Not written by Save, not loaded by Read, and ignored by Equals. It only appears in FullName.
    /// </summary>
    private string taskNote = string.Empty;
    /// <summary>
    /// Gets or sets the task note.
    /// </summary>
    public string Note
    {
        get => taskNote;
        set => taskNote = value;
    }

    private string paramName = string.Empty;
    /// <summary>
    /// Gets or set the name of the parameter that has the name of the task to run.
    /// </summary>
    public string ParameterName

    {
        get => paramName;
        set => paramName = value;
    }

    private string columnName = string.Empty;
    /// <summary>
    /// Gets or set the name of the column that has the name of the task to run in the first row.
    /// </summary>
    public string ColumnName
    {
        get => columnName;
        set => columnName = value;
    }

    /// <summary>
    /// Gets task's full name
    /// </summary>
    public string FullName
    {
        get
        {
            // Only List tasks show a note, placed in parentheses after the name when the note is
            // not empty. Any type other than List or Parameter is shown as a column.
            if (Type == MorphServerTaskType.List)
            {
                var result = Name;
                if (!string.IsNullOrEmpty(Note))
                {
                    result += " "+Note.InParentheses();
                }
                return result;

            }
            if(Type == MorphServerTaskType.Parameter)
            {
                return ParameterName.ParameterName();
            }
            return ColumnName.ColumnName();
        }
    }

    /// <summary>
    /// Returns true if the task is not defined
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            // A List task counts as empty only when its Id is Guid.Empty, whatever its name. The
            // other types test only their own name field.
            if (Type == MorphServerTaskType.List) return Id == Guid.Empty;
            if (Type == MorphServerTaskType.Parameter) return string.IsNullOrEmpty(ParameterName);
            return string.IsNullOrEmpty(ColumnName);
        }
    }

    /// <summary>
    /// Collects column names referred in this item
    /// </summary>
    /// <param name="refColumnNames">Collection to add item to.</param>
    public void CollectColumnNames(List<string> refColumnNames)
    {
        // Only the FirstValue type contributes a column name.
        if (Type != MorphServerTaskType.FirstValue) return;
        refColumnNames.Add(ColumnName);
    }
    
    /// <summary>
    /// Collects parameter names referred in this item
    /// </summary>
    /// <param name="refParameterNames">Collection to add item to.</param>
    public void CollectParameterNames(List<string> refParameterNames)
    {
        if (Type != MorphServerTaskType.Parameter) return;
        refParameterNames.Add(ParameterName);
    }
    
    /// <summary>
    /// Validates the component's properties
    /// </summary>
    public void ValidateProperties(ErrorCollection res)
    {
        // List tasks are validated by Name, not by Id. Any type other than List or Parameter is
        // validated as a column.
        if (Type == MorphServerTaskType.List)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, Name, "Task");
            return;
        }
        if (Type == MorphServerTaskType.Parameter)
        {
            ValidationUtil.ValidateRequiredStringProperty(res, ParameterName, "Task ID Parameter");
            return;
        }
        ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Task ID Column");
    }

    /// <summary>
    /// Read this element from XML
    /// </summary>
    /// <param name="data">XML data</param>
    public void Read(XElement data)
    {
        // Only the fields of the stored type are read, and the others keep whatever values this
        // object already had.
        Type = XmlUtil.GetXAttributeEnumValue(data, nameof(Type), MorphServerTaskType.List);
        if (Type == MorphServerTaskType.List)
        {
            Id = XmlUtil.GetXAttributeGuidValue(data, nameof(Id));
            Name = XmlUtil.GetXAttributeValue(data, nameof(Name), true);
            return;
        }
        if (Type == MorphServerTaskType.Parameter)
        {
            ParameterName = XmlUtil.GetXAttributeValue(data, nameof(ParameterName), true);
            return;
        }
        ColumnName = XmlUtil.GetXAttributeValue(data, nameof(ColumnName), true);
    }

    /// <summary>
    /// Save this element to XML
    /// </summary>
    /// <param name="name">XML data</param>
    public XElement Save(string name)
    {
        // Writes only the fields for the current type, mirroring Read. The Note is never written.
        var result = new XElement(name);
        result.Add(XmlUtil.CreateAttribute(nameof(Type), Type));
        if (Type == MorphServerTaskType.List)
        {
            result.Add(
                XmlUtil.CreateAttribute(nameof(Id), Id),
                XmlUtil.CreateAttribute(nameof(Name), Name)
            );
        }
        else if (Type == MorphServerTaskType.Parameter)
        {
            result.Add(XmlUtil.CreateAttribute(nameof(ParameterName), ParameterName));
        }
        else
        {
            result.Add(XmlUtil.CreateAttribute(nameof(ColumnName), ColumnName));
        }
        return result;
    }
    
    /// <summary>
    /// Checks of an object is equal to this object
    /// </summary>
    public bool Equals(MorphServerTask other)
    {
        // Compares only the field that identifies the task for its type: Id for List, otherwise
        // the parameter name or the column name. Name and Note are ignored, so two List tasks with
        // the same Id and different names are equal.
        if (other == null) return false;
        if (Type != other.Type) return false;
        if (other.Type == MorphServerTaskType.List) 
            return Id == other.Id;
        if (other.Type == MorphServerTaskType.Parameter) 
            return ParameterName == other.ParameterName;
        return ColumnName == other.ColumnName;
    }

    /// <summary>
    /// Creates a copy of this object
    /// </summary>
    /// <returns></returns>
    public MorphServerTask Clone()
    {
        // A shallow copy is enough, because every field is a Guid, an enum or an immutable string.
        return (MorphServerTask)MemberwiseClone();
    }

    public static bool IsNullOrEmpty(MorphServerTask task) => task == null || task.IsEmpty;

    /// <summary>
    /// Gets a guid of the task to run, i.e. task ID, from the corresponding parameter 
    /// or column configured in this object, or get the task ID specified directly.
    /// </summary>
    public Guid GetTaskId(ParameterCollection parameters, MetaDataset metaDataset = null)
    {
        // A List task returns its stored Id as is, even when it is Guid.Empty.
        if (Type == MorphServerTaskType.List)
        {
            return Id;
        }
        else if (Type == MorphServerTaskType.Parameter)
        {
            if (!string.IsNullOrEmpty(ParameterName))
            {
                var param = parameters.FindByName(ParameterName);
                if (param == null)
                    throw new Exception("No parameter named " + ParameterName);
                // Evaluated text takes precedence over an evaluated value. A parameter that is
                // neither leaves the empty string, which fails the Guid parse and throws.
                var paramValue = string.Empty;
                if (param.IsEvaluatedText)
                    paramValue = param.EvaluatedTextValue;
                else if (param.IsEvaluated)
                    paramValue = param.EvaluatedValueToString();
                if (!Guid.TryParse(paramValue, out var paramGuid))
                    throw new Exception("Parameter contains a non-Guid value");
                return paramGuid;
            }
            throw new Exception("Specific task ID parameter is not specified");
        }
        else
        {
            if (!string.IsNullOrEmpty(ColumnName))
            {
                // Only the first value of the column is used. An empty cell becomes the empty
                // string and throws as a non-Guid value.
                var cell = MetaDataset.GetFirstValue(metaDataset, ColumnName);
                if (!Guid.TryParse(cell.IsNothing ? string.Empty : cell.ToString(), out var paramGuid))
                    throw new Exception("Column values contains a non-Guid value");
                return paramGuid;
            }
            throw new Exception("Specific task ID column is not specified");
        }
    }

    /// <summary>
    /// Displays task's name
    /// </summary>
    public override string ToString() => FullName;

    /// <summary>
    /// Generates a string that represents the current object for documentation purposes 
    /// </summary>
    public string ToDescriptionDocumentationString(string firstValueText = "specified by the first value in ")
    {
        // A List task is described by its quoted Name only, and the Note is left out.
        if (Type == MorphServerTaskType.Parameter)
            return ParameterName.ParameterName();
        if (Type == MorphServerTaskType.FirstValue)
            return firstValueText + $" {ColumnName.ColumnName()}";
        return Name.InQuotes();
    }
}

/// <summary>
/// Compares tasks
/// </summary>
public class MorphServerTaskComparer : IEqualityComparer<MorphServerTask>, System.Collections.IEqualityComparer
{
    /// <summary>
    /// A null on either side, including both, compares as not equal.
    /// </summary>
    public bool Equals(MorphServerTask x, MorphServerTask y)
    {
        return x != null && y != null && x.Equals(y);
    }

    public int GetHashCode(MorphServerTask obj)
    {
        return TaskHash(obj);
    }

    private static int TaskHash(MorphServerTask obj)
    {
        if (obj.Type == MorphServerTaskType.List) return HashCode.Combine(obj.Type, obj.Id);
        if (obj.Type == MorphServerTaskType.Parameter) return HashCode.Combine(obj.Type, obj.ParameterName);
        return HashCode.Combine(obj.Type, obj.ColumnName);
    }

    bool System.Collections.IEqualityComparer.Equals(object x, object y)
    {
        return Equals(x as MorphServerTask, y as MorphServerTask);
    }

    int System.Collections.IEqualityComparer.GetHashCode(object obj)
    {
        return obj is MorphServerTask task ? TaskHash(task) : obj.GetHashCode();
    }
}


/// <summary>
/// Stores a task parameter.
/// </summary>
public class MorphServerTaskParameter : IXmlPersistable
{
    public MorphServerTaskParameter() {
    }

    /// <summary>
    /// The value keeps the Text type set by the field initializer; only its content is assigned.
    /// </summary>
    public MorphServerTaskParameter(string name, string value) {
        Name = name;
        Value.Value = value;
    }

    private string name = string.Empty;
    /// <summary>
    /// Gets or set the parameter name.
    /// </summary>
    public string Name
    {
        get => name;
        set => name = value;
    }

    private TypifiedText value = new(TypifiedTextType.Text);
    /// <summary>
    /// Gets or set the parameter value.
    /// </summary>
    public TypifiedText Value
    {
        get => value;
        set => this.value = value;
    }

    /// <summary>
    /// Collects column names referred in this item
    /// </summary>
    /// <param name="names">Collection to add item to. Can be null.</param>
    public void CollectColumnNames(List<string> names)
    {
        this.Value.CollectColumnNames(names);
    }

    /// <summary>
    /// Collects parameter names referred in this item
    /// </summary>
    /// <param name="names">Collection to add item to. Can be null.</param>
    public void CollectParameterNames(List<string> names)
    {
        this.Value.CollectParameterNames(names);
    }

    /// <summary>
    /// Read this element from XML
    /// </summary>
    /// <param name="data">XML data</param>
    public void Read(XElement data)
    {
        // Name comes from an attribute and Value from a child element named Value, matching Save.
        Name = XmlUtil.GetXAttributeValue(data, nameof(Name), true);
        Value.Read(data.Element(nameof(Value)));
    }

    /// <summary>
    /// Save this element to XML
    /// </summary>
    /// <param name="name">XML data</param>
    public XElement Save(string name)
    {
        return new XElement(name, new object[] {
            XmlUtil.CreateAttribute(nameof(Name), Name),
            Value.Save(nameof(Value))
        });
    }

    /// <summary>
    /// Creates a copy of this object
    /// </summary>
    public MorphServerTaskParameter Clone()
    {
        // Value is cloned as well, so editing the copy's value leaves this object's value
        // unchanged.
        return new MorphServerTaskParameter()
        {
            Name = Name,
            Value = Value.Clone()
        };
    }
}
