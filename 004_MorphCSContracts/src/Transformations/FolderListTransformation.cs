/*
 * Defines a zero-input, one-output action that lists the folders inside a chosen folder and can
 * also descend into subfolders up to a set depth. Its settings are the folder path, the output
 * columns, the subfolder switch, the scan depth and an error-tolerance flag. They are validated
 * against project parameters, read from and written to XML, and turned into a short description
 * and structured documentation. Scan depth and the ignore-errors flag matter only while
 * ScanSubfolders is set: validation, parameter collection, XML reading, saving and documentation
 * all skip them otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Collections;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
  [HelpTopic("folderlist")]
  [ActionCategory("Create", "Generate")]
  [MiniHelp("Generate a list of folders in a specified folder. Optionally, scan folders recursively.")]
  [DisplayName("List of folders")]
  public class FolderListTransformation : ActionBase
  {
    /// <summary>
    /// Both constructors pass the same base counts (no inputs, one output) and the same true flag
    /// to TypifiedPath; only the starting path value differs.
    /// </summary>
    public FolderListTransformation()
      : base(0, 1)
    {
      FolderPath = new TypifiedPath(true);
    }

    public FolderListTransformation(string folderPath)
      : base(0, 1)
    {
      FolderPath = new TypifiedPath(folderPath, true);
    }

    TypifiedPath m_folderPath;
    public TypifiedPath FolderPath
    {
      get => m_folderPath;
      set => m_folderPath = value;
    }

    /// <summary>
    /// Defaults to a single column holding each folder name with its path, so a fresh action passes
    /// the non-empty Columns check in validation.
    /// </summary>
    FolderColumnCollection m_columns = new FolderColumnCollection { FolderColumn.FolderNameWithPath };
    public FolderColumnCollection Columns
    {
      get => m_columns;
      set => m_columns = value;
    }

    bool m_scanSubfolders;
    public bool ScanSubfolders
    {
      get => m_scanSubfolders;
      set => m_scanSubfolders = value;
    }

    /// <summary>
    /// Starts at one level; it is validated against the 1 to 1000 limits only when subfolder
    /// scanning is on.
    /// </summary>
    TypifiedNumber m_scanDepth = new TypifiedNumber { IntNumberValue = 1 };
    public TypifiedNumber ScanDepth
    {
      get => m_scanDepth;
      set => m_scanDepth = value;
    }

    /// <summary>
    /// Defaults to true here, but ReadOverride uses false when the attribute is absent and reads it
    /// only when ScanSubfolders is set; a loaded action without scanning keeps its current value.
    /// </summary>
    bool m_ignoreScanErrors = true;
    public bool IgnoreScanErrors
    {
      get => m_ignoreScanErrors;
      set => m_ignoreScanErrors = value;
    }

    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
    {
      // Range limits passed to the ScanDepth check below, which runs only while scanning
      // subfolders.
      int min = 1, max = 1000;
      FolderPath.ValidateProperties(res, ErrorIssueNames.SourceFolder, true, proj.Parameters);
      if (!Columns.Any())
        res.Add(ErrorIssueNames.ColumnsToGenerateMissing);
      if (ScanSubfolders)
        ScanDepth.ValidateProperties(res, ErrorIssueNames.ScanningDepth, true, proj.Parameters,
          min, max, false);
    }

    public override string Description
    { get
      {
        if (!ArePropertiesValid)
          return null;
        return "Create list for folder "
          + FolderPath.Value + ".";
      }
    }

    public override void CollectParameterNames()
    {
      FolderPath.CollectParameterNames(RefParameterNames);
      if (ScanSubfolders)
        ScanDepth.CollectParameterNames(RefParameterNames);
    }

    public override void CollectColumnNames()
    {
      CollectColumnNames(Columns.Descriptions);
    }

    public override void ReadOverride(XElement data)
    {
      FolderPath.Read(data.Element(XName.Get("FolderPath")));
      Columns.Read(data.Element(XName.Get("Columns")));
      // ScanSubfolders must be read before depth and error flag because it decides whether those
      // are read at all; Save writes them under the same condition.
      ScanSubfolders = XmlUtil.GetXAttributeBoolValue(data, "ScanSubfolders", false);
      if (ScanSubfolders)
      {
        ScanDepth.Read(data.Element(XName.Get("ScanDepth")));
        IgnoreScanErrors = XmlUtil.GetXAttributeBoolValue(data, "IgnoreScanErrors", false);
      }
    }

    public override XElement Save(string name)
    {
      var x = base.Save(name);
      x.Add(FolderPath.Save("FolderPath"));
      x.Add(Columns.Save("Columns"));
      x.Add(new XAttribute("ScanSubfolders", ScanSubfolders));
      if (ScanSubfolders)
      {
        x.Add(ScanDepth.Save("ScanDepth"));
        x.Add(new XAttribute("IgnoreScanErrors", IgnoreScanErrors));
      }
      return x;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices)
    {
      step.Description.AddText("Create list for folder ");
      step.Description.AddFileName(FolderPath.ToString(false));
      step.Description.AddText(".");
      step.Items.Add(new Paragraph("include the following columns:"));
      step.Items.Add(new List(ListType.Unordered, Columns.Descriptions));
      if (ScanSubfolders)
      {
        // The depth is phrased as a quantity of "level" units inside one sentence, and an error
        // note is appended when IgnoreScanErrors is set.
        var quantStr = ScanDepth.ToQuantityString("level");
        var innerText = "scan subfolders up to " + quantStr + " deep";
        if (IgnoreScanErrors)
          innerText += " (ignore errors during scanning)";
        step.Items.Add(new Paragraph(innerText));
      }
    }
  }
}
