using System.IO;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// An image element of a worksheet tab's report: the file it was taken from, the image itself as base64
    /// (SerializedImage, kept from ImageData, the bytes the desktop draws, and turned back into them when the module
    /// is read) and whether it is scaled or clipped to its box. Saved with the attributes fileName, renderMode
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

        private byte[] imageData;

        /// <summary>
        /// The image bytes the desktop holds and draws; SerializedImage follows them, so that the image is saved with
        /// the element (the module and page copies also turn them into SerializedImage before they save, and back
        /// after they read).
        /// </summary>
        public byte[] ImageData
        {
            get { return imageData; }
            set
            {
                imageData = value;
                SerializedImage = value == null ? null : System.Convert.ToBase64String(value);
            }
        }

        public ReportImageRenderMode RenderMode { get; set; }

        public override string DisplayName => Path.GetFileName(FileName);

        /// <summary>
        /// The image saved with the element becomes the image the desktop draws, once the module is read.
        /// </summary>
        public override void ReadReferences(bool instantiateBinaryResources = true)
        {
            if (instantiateBinaryResources && !string.IsNullOrEmpty(SerializedImage))
                ImageData = System.Convert.FromBase64String(SerializedImage);
        }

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
