using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Reporting
{
    /// <summary>
    /// A report element showing a model object (a table or chart) of its tab, referred to by name. Saved with
    /// the attribute modelObjectName beside the position and size.
    /// </summary>
    public class ReportModelObject : PdfReporting.ReportObject, ReportObject
    {
        private string modelObjectName = string.Empty;

        public ReportModelObject()
        {
        }

        public ReportModelObject(ModelObject modelObject)
        {
            ModelObject = modelObject;
        }

        public Tab Tab { get; set; }

        public Project Project => Tab?.Project;

        private ModelObject modelObject;

        /// <summary>
        /// Setting the object also sets the name it is saved under.
        /// </summary>
        public ModelObject ModelObject
        {
            get { return modelObject; }
            set
            {
                modelObject = value;
                if (value != null)
                    modelObjectName = value.Name;
            }
        }

        public string ModelObjectName
        {
            get { return ModelObject != null ? ModelObject.Name : modelObjectName; }
            set { modelObjectName = value ?? string.Empty; }
        }

        public override string DisplayName => ModelObjectName;

        /// <summary>
        /// Looks the object up by name among the tab's model objects; an unknown name leaves ModelObject null.
        /// </summary>
        public override void ReadReferences(bool instantiateBinaryResources = true)
        {
            modelObject = Tab?.ModelObjects.FindByKey(modelObjectName);
        }

        public override void Read(XElement data)
        {
            base.Read(data);
            ModelObjectName = XmlUtil.GetXAttributeValue(data, "modelObjectName");
        }

        public override XElement Save(string name)
        {
            XElement result = base.Save(name);
            result.Add(XmlUtil.CreateAttribute("modelObjectName", ModelObjectName));
            return result;
        }
    }
}
