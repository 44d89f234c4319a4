using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Export file type for paginated report
    ///</summary>
    public enum PowerBiPaginatedExportFileType
    {
        ///<summary>
        /// PDF
        ///</summary>
        [Description("PDF")]
        Pdf,

        ///<summary>
        /// Accessible PDF
        ///</summary>
        [Description("Accessible PDF")]
        AccessiblePdf,

        ///<summary>
        /// PPTX
        ///</summary>
        [Description("PPTX")]
        Pptx,

        ///<summary>
        /// XLSX
        ///</summary>
        [Description("XLSX")]
        Xlsx,

        ///<summary>
        /// DOCX
        ///</summary>
        [Description("DOCX")]
        Docx,

        ///<summary>
        /// CSV
        ///</summary>
        [Description("CSV")]
        Csv,

        ///<summary>
        /// XML
        ///</summary>
        [Description("XML")]
        Xml,

        ///<summary>
        /// MHTML
        ///</summary>
        [Description("MHTML")]
        Mhtml,

        ///<summary>
        /// HTML
        ///</summary>
        [Description("HTML")]
        Html,

        ///<summary>
        /// Image
        ///</summary>
        [Description("Image")]
        Image
    }
}
