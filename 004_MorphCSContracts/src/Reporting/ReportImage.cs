using System.IO;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// An image element of a worksheet tab's report: the file it was taken from, the image itself as base64
    /// (SerializedImage, which the desktop fills from its bitmap before saving and turns back into one after
    /// loading) and whether it is scaled or clipped to its box. Saved with the attributes fileName, renderMode
    /// and a child image beside the position and size.
    /// </summary>
    public class ReportImage : PdfReporting.ReportObject, ReportObject
    {
        private string fileName = string.Empty;

        public ReportImage()
        {
        }

        public ReportImage(string fileName)
        {
            FileName = fileName;
        }

        public Tab Tab { get; set; }

        public Project Project => Tab?.Project;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value ?? string.Empty; }
        }

        public string SerializedImage { get; set; }

        /// <summary>
        /// The image bytes the desktop holds; it turns them into SerializedImage before the module is copied and back
        /// after it is pasted.
        /// </summary>
        public byte[] ImageData { get; set; }

        public ReportImageRenderMode RenderMode { get; set; }

        public override string DisplayName => Path.GetFileName(FileName);

        public override void Read(XElement data)
        {
            base.Read(data);
            FileName = XmlUtil.GetXAttributeValue(data, "fileName");
            RenderMode = XmlUtil.GetXAttributeEnumValue(data, "renderMode", ReportImageRenderMode.Scale);
            SerializedImage = data.Element("image")?.Value;
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            result.Add(XmlUtil.CreateAttribute("fileName", FileName), XmlUtil.CreateAttribute("renderMode", RenderMode));
            if (!string.IsNullOrEmpty(SerializedImage))
                result.Add(new XElement("image", SerializedImage));
            return result;
        }
    }
}
