using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.InputState
{
    /// <summary>
    /// What a newly started desktop instance opens first: a module, optionally a table (model object) and an action position
    /// in it (-1 for none), and parameter values that override the project's own. One instance writes it to a
    /// temporary file (SaveFile), the started one reads it back (ReadFile) and deletes the file.
    /// </summary>
    public class InputState
    {
        private const string RootElementName = "InputState";
        private const string ParametersElementName = "Parameters";
        private const string ParameterElementName = "Parameter";
        private const string ResultElementName = "Result";

        public string ModuleName { get; set; }

        /// <summary>
        /// The table to open: the error views set it as TableName, the started instance reads ModelObjectName (one store).
        /// </summary>
        public string TableName { get => ModelObjectName; set => ModelObjectName = value; }

        public string ModelObjectName { get; set; }

        public int ActionPosition { get; set; } = -1;

        public InputParameterCollection Parameters { get; } = new InputParameterCollection();

        public void SaveFile(string path)
        {
            var root = new XElement(RootElementName);
            SetAttribute(root, nameof(ModuleName), ModuleName);
            SetAttribute(root, nameof(ModelObjectName), ModelObjectName);
            root.SetAttributeValue(nameof(ActionPosition), ActionPosition.ToString(CultureInfo.InvariantCulture));

            var parameters = new XElement(ParametersElementName);
            foreach (InputParameter parameter in Parameters)
            {
                var element = new XElement(ParameterElementName);
                SetAttribute(element, "Name", parameter.Name);
                if (parameter.Result != null)
                {
                    element.Add(CellSet.SaveCell(parameter.Result, ResultElementName));
                }
                parameters.Add(element);
            }
            root.Add(parameters);

            new XDocument(root).Save(path);
        }

        /// <summary>
        /// Reads a file written by SaveFile into this state; the parameters read are added to those already held.
        /// </summary>
        public void ReadFile(string path)
        {
            XElement root = XDocument.Load(path).Root;
            ModuleName = XmlUtil.GetXAttributeValue(root, nameof(ModuleName), false);
            ModelObjectName = XmlUtil.GetXAttributeValue(root, nameof(ModelObjectName), false);
            string position = XmlUtil.GetXAttributeValue(root, nameof(ActionPosition), false);
            ActionPosition = int.TryParse(position, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : -1;

            XElement parameters = root.Element(ParametersElementName);
            if (parameters == null)
            {
                return;
            }
            foreach (XElement element in parameters.Elements(ParameterElementName))
            {
                Parameters.Add(new InputParameter(
                    XmlUtil.GetXAttributeValue(element, "Name", false),
                    CellSet.ReadCell(element.Element(ResultElementName))));
            }
        }

        private static void SetAttribute(XElement element, string name, string value)
        {
            if (value != null)
            {
                element.SetAttributeValue(name, value);
            }
        }
    }

    /// <summary>
    /// A parameter value handed to the started instance: the parameter's name and its value (null if none).
    /// </summary>
    public class InputParameter
    {
        public InputParameter(string name, Cell result)
        {
            Name = name;
            Result = result;
        }

        public string Name { get; }

        public Cell Result { get; }
    }

    public class InputParameterCollection : List<InputParameter>
    {
    }
}
