/*
 * Command that saves a workbook as PDF to a typed file path. It can limit the output to a page
 * range from 1 to MaxPages and to a chosen list of worksheets, and it has an option for when the
 * file exists. Two flags gate most of the logic. SaveAllPages decides whether FromPage and ToPage
 * are collected, validated, read and saved at all. SaveAllWorksheets does the same for the
 * worksheet list. Read and Save write the gated parts only when the flag is false, so the two must
 * stay in step.
 */
namespace Morph.CSContracts.Commands;

using Actions;
using Attributes;
using Capabilities;
using Documentation;
using Errors;
using Parameters;
using System.Collections.Generic;
using System.Xml.Linq;
using Util;

/// <summary>
/// CSContracts.ExcelCommandSavePdf
/// </summary>
[ActionCapabilityAttribute(ActionCapability.SaveExcelWorkbookAsPdf)]
[HelpTopic("excelcommand-savepdf")]
public class ExcelCommandSavePdf : ExcelCommandBase
{
    /// <summary>
    /// Largest page number accepted for FromPage and ToPage.
    /// </summary>
    public const int MaxPages = 32766;
    private FileExistsOptionWithRename fileExistsOption;
    private TypifiedPath pdfFileName = new TypifiedPath();
    /// <summary>
    /// By default all pages of all worksheets are saved, and both page bounds start at 1.
    /// </summary>
    private bool saveAllPages = true;
    private TypifiedNumber fromPage = new TypifiedNumber(1);
    private TypifiedNumber toPage = new TypifiedNumber(1);
    private bool saveAllWorksheets = true;
    private StringCollection worksheetNames = new StringCollection();

    public ExcelCommandSavePdf(ExcelCommandAction action)
      : base(action)
    {
    }

    public TypifiedPath PdfFileName { get => pdfFileName; set => pdfFileName = value; }

    public bool SaveAllPages { get => saveAllPages; set => saveAllPages = value; }

    public TypifiedNumber FromPage { get => fromPage; set => fromPage = value; }

    public TypifiedNumber ToPage { get => toPage; set => toPage = value; }

    public bool SaveAllWorksheets { get => saveAllWorksheets; set => saveAllWorksheets = value; }

    public StringCollection WorksheetNames { get => worksheetNames; set => worksheetNames = value; }

    public FileExistsOptionWithRename FileExistsOption { get => fileExistsOption; set => fileExistsOption = value; }

    public override string GetDescription(TypifiedPath fileName) => "Save workbook " + fileName.ToString(true, "'") + " as PDF";

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        this.PdfFileName.CollectParameterNames(refParameterNames);
        // Page bounds matter only for a partial save, so their parameter references are skipped
        // when all pages are saved.
        if (this.SaveAllPages)
            return;
        this.FromPage.CollectParameterNames(refParameterNames);
        this.ToPage.CollectParameterNames(refParameterNames);
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        this.PdfFileName.CollectColumnNames(refColumnNames);
        if (this.SaveAllPages)
            return;
        this.FromPage.CollectColumnNames(refColumnNames);
        this.ToPage.CollectColumnNames(refColumnNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // Lower bound for both page numbers.
        int num1 = 1;
        // Page numbers must lie between 1 and 32766.
        int maximum = MaxPages;
        // The output path is required and is validated against the owning action's project.
        this.PdfFileName.ValidateProperties(res, "PDF file name", true, this.Action.Project, parameters, this.FirstInput, true);
        if (!this.SaveAllPages)
        {
            // Each bound is checked on its own against the range 1 to 32766. Nothing here compares
            // FromPage with ToPage.
            this.FromPage.ValidateProperties(res, "From page", true, parameters, this.FirstInput, new decimal?(num1), new decimal?(maximum), new bool?(false));
            this.ToPage.ValidateProperties(res, "To page", true, parameters, this.FirstInput, new decimal?(num1), new decimal?(maximum), new bool?(false));
        }
        // An error under "Worksheet names" is added only when specific worksheets are chosen and
        // the list is null or empty.
        if (this.SaveAllWorksheets || !CollectionUtil.IsListNullOrEmpty(this.WorksheetNames))
            return;
        res.Add("Worksheet names");
    }

    public override void Read(XElement data)
    {
        this.PdfFileName.Read(data.Element("PdfFileName"));
        // Both flags default to true when absent. When a flag is true, its gated elements are not
        // read, so the page bounds keep their value of 1 and the list keeps its current contents.
        this.SaveAllPages = XmlUtil.GetXAttributeBoolValue(data, "SaveAllPages", true);
        if (!this.SaveAllPages)
        {
            this.FromPage.Read(data.Element("FromPage"));
            this.ToPage.Read(data.Element("ToPage"));
        }
        this.SaveAllWorksheets = XmlUtil.GetXAttributeBoolValue(data, "SaveAllWorksheets", true);
        if (!this.SaveAllWorksheets)
            this.WorksheetNames.Read(data.Element("WorksheetNames"));
        // A missing attribute gives Overwrite.
        this.FileExistsOption = XmlUtil.GetXAttributeEnumValue(data, "FileExistsOption", FileExistsOptionWithRename.Overwrite);
    }

    public override XElement Save(string name)
    {
        // The flags and the file-exists option are always written, and the page range and
        // worksheet list are added only when their flag is false.
        XElement element = new XElement((XName)name, this.PdfFileName.Save("PdfFileName"), XmlUtil.CreateAttribute("SaveAllPages", this.SaveAllPages), XmlUtil.CreateAttribute("SaveAllWorksheets", this.SaveAllWorksheets), XmlUtil.CreateAttribute("FileExistsOption", this.FileExistsOption));
        if (!this.SaveAllPages)
            element.Add(this.FromPage.Save("FromPage"), this.ToPage.Save("ToPage"));
        if (!this.SaveAllWorksheets)
            element.Add(this.WorksheetNames.Save("WorksheetNames"));
        return element;
    }

    /// <summary>
    /// The path, page numbers and worksheet list are cloned, and the flags and option are copied by
    /// value.
    /// </summary>
    public override ExcelCommandBase Clone(ExcelCommandAction action) => new ExcelCommandSavePdf(action) { PdfFileName = this.PdfFileName.Clone(), SaveAllPages = this.SaveAllPages, FromPage = this.FromPage.Clone(), ToPage = this.ToPage.Clone(), SaveAllWorksheets = this.SaveAllWorksheets, WorksheetNames = this.WorksheetNames.Clone(), FileExistsOption = this.FileExistsOption };

    public override void GenerateDocumentation(Step step, TypifiedPath fileName)
    {
        step.Description.AddText("Save workbook ", null);
        fileName.AddFileToDocumentation(step.Description, "'");
        step.Description.AddText(" as PDF, to file ", null);
        this.PdfFileName.AddToDocumentation(step.Description, "'", string.Empty);
        step.Description.AddText(".", null);
        if (this.SaveAllPages)
        {
            step.AddParagraph("All printable pages are saved to the PDF files.");
        }
        else
        {
            // For a partial save, the documentation shows each page bound in its typed form.
            step.AddParagraph("Beginning with page " + this.FromPage.ToString("''") + ", and ending with " + this.ToPage.ToString("''"));
        }
        if (this.SaveAllWorksheets)
        {
            step.AddParagraph("All worksheets that can be printed are saved to the PDF files.");
        }
        else
        {
            // The worksheet list goes in as a separate paragraph and bulleted list on the step,
            // not in the description line.
            step.Items.Add(new Paragraph("The following worksheets are saved to the PDF files:"));
            step.Items.Add(new List(ListType.Unordered, this.WorksheetNames));
        }
        // The file-exists behaviour is always documented last, whatever the page and worksheet
        // settings are.
        step.Description.AddFileExistsOption(this.FileExistsOption);
    }
}
