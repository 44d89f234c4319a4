/*
 * Defines a hidden one-input, one-output export action that writes table data to a file as a
 * script of a chosen type, with a SQL dialect naming the format for the SQL case. The dialect
 * starts as a NullSqlDialectType placeholder, which validation reports as a missing value. It is
 * persisted by class name and restored through SqlDialectTypesRegistry. Description and
 * InputOutputDescription return null until properties are valid, and the action counts as causing
 * side effects unless skipped.
 */
using System;
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors.SqlDialectsType;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
  [HelpTopic("generatescript")]
  [ActionCategory("Export", "Database")]
  [HiddenFeature]
  [MiniHelp("Export table data as a script.")]
  [DisplayName("Generate script")]
  public class GenerateScriptTransformation : ActionBase
  {
    public GenerateScriptTransformation()
      : base(1, 1)
    {
    }

    TypifiedPath m_fileName = new TypifiedPath();
    public TypifiedPath FileName
    {
      get => m_fileName;
      set => m_fileName = value;
    }

    ScriptType m_scriptType;
    public ScriptType ScriptType
    {
      get => m_scriptType;
      set => m_scriptType = value;
    }

    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
    {
      FileName.ValidateProperties(res, ErrorIssueNames.OutputFolder, true, proj.Parameters);
      // The initial dialect object is a NullSqlDialectType, so this error is raised until a real
      // dialect is assigned or read, whatever ScriptType is.
      if (SqlDialectType is NullSqlDialectType)
        res.AddError(new MissingPropertyValueError(ErrorIssueNames.TableSqlDialect));
    }

    public override string Description
    { get {
        if (ArePropertiesValid)
          return "Export table data as "
            + EnumUtil.GetEnumDescription(ScriptType) + ".";
        return null;
      } }

    public override InputOutputDescription InputOutputDescription
    {
      get
      {
        if (ArePropertiesValid)
          return new InputOutputDescription(EnumUtil.GetEnumDescription(ScriptType) + " file",
            FileName.ToString(false));
        return null;
      }
    }

    /// <summary>
    /// Writing the output file is a side effect, so every instance that is not skipped reports one.
    /// </summary>
    public override bool CausesSideEffects => !IsSkipped;

    public override void CollectParameterNames()
    {
      FileName.CollectParameterNames(RefParameterNames);
    }

    ISqlDialectType m_sqlDialectType = new NullSqlDialectType();
    public ISqlDialectType SqlDialectType
    {
      get => m_sqlDialectType;
      set
      {
        // Rejecting null keeps the field always holding an object; NullSqlDialectType stands for
        // "none chosen" instead.
        if (value is null)
          throw new ArgumentNullException("value");
        m_sqlDialectType = value;
      }
    }

    public override void ReadOverride(XElement data)
    {
      FileName.Read(data.Element(XName.Get("FileName")));
      // A missing ScriptType attribute falls back to Sql.
      ScriptType = XmlUtil.GetXAttributeEnumValue(data, "ScriptType", ScriptType.Sql);
      var sqlDialectTypeName = XmlUtil.GetXAttributeValue(data, "SqlDialectTypeName", true, false);
      // The registry turns the stored class name back into a dialect object; if that lookup
      // returns null, the setter throws.
      SqlDialectType = SqlDialectTypesRegistry.GetByClassName(sqlDialectTypeName);
    }

    public override XElement Save(string name)
    {
      var x = base.Save(name);
      x.Add(FileName.Save("FileName"));
      x.Add(new XAttribute("ScriptType", ScriptType));
      // The attribute is left out when ClassName is empty.
      XmlUtil.AddStringAttributeIfNotEmpty(x, "SqlDialectTypeName", SqlDialectType.ClassName, false);
      return x;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices)
    {
      var desc = "Export table data as "
        + EnumUtil.GetEnumDescription(ScriptType);
      // Only the SQL script type mentions its dialect, giving text such as "Export table data as
      // X. Use Y format."
      if (ScriptType == ScriptType.Sql)
        desc += ". Use " + SqlDialectType.FullName + " format";
      desc += ".";
      step.Description.AddText(desc);
    }
  }
}
