/*
 * Models a Salesforce select query: the object to read, its own field names, related parent and
 * child objects with their chosen fields, an optional filter text and an optional row limit. The
 * two boolean switches decide whether filter and limit take part in validation, column and
 * parameter collection, XML reading and saving, and documentation. Read, Save and Clone cover the
 * same members. GenerateDocumentation writes the query as a sentence followed by a combined list
 * of every field it includes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.FSContracts;
using Morph.CSContracts.Attributes;
using Morph.DataServices;

namespace Morph.CSContracts.Actions.Salesforce
{
    public class SalesforceQuery : IXmlPersistable
    { 
        private bool useFilter;
        private bool useFirstObjects;
        private TypifiedText objectName = new TypifiedText(TypifiedTextType.Text);
        private StringCollection fieldNames = new StringCollection();
        private SalesforceObjectCollection parents = new SalesforceObjectCollection();
        private SalesforceObjectCollection children = new SalesforceObjectCollection();
        private string filter = String.Empty;
        /// <summary>
        /// The limit starts at 100. Read replaces it only when useFirstObjects is set, so a query
        /// loaded with the limit off keeps this default.
        /// </summary>
        private TypifiedNumber firstObjects = new TypifiedNumber(100);

        public SalesforceQuery() { }

        public TypifiedText ObjectName { get { return objectName; } set { objectName = value; } }

        public StringCollection FieldNames { get { return fieldNames; } set { fieldNames = value; } }

        public SalesforceObjectCollection Parents { get { return parents; } set { parents = value; } }

        public SalesforceObjectCollection Children { get { return children; } set { children = value; } }

        public bool UseFilter { get { return useFilter; } set { useFilter = value; } }

        public string Filter { get { return filter; } set { filter = value; } }

        public bool UseFirstObjects { get { return useFirstObjects; } set { useFirstObjects = value; } }

        public TypifiedNumber FirstObjects { get { return firstObjects; } set { firstObjects = value; } }

        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
            ObjectName.ValidateProperties(res, "objectName", true, parameters, metaDataset);

            if (UseFilter)
            {
                ValidationUtil.ValidateRequiredStringProperty(res, Filter, "filter");
            }

            if (UseFirstObjects)
            {
                FirstObjects.ValidateProperties(res, "firstObjects", true, parameters, metaDataset, 0);
            }

            // The query must name at least one field from some source. If there are no own fields
            // and no parent or child objects, one message is added. A parent or child that has no
            // fields is reported by its own validation just below instead.
            if (this.FieldNames.IsListNullOrEmpty() && this.Parents.IsListNullOrEmpty() && this.Children.IsListNullOrEmpty())
            {
                res.Add("Please specify at least one field.");
            }

            Parents.ValidateProperties(res);
            Children.ValidateProperties(res);
        }

        /// <summary>
        /// Names are appended in a fixed order: object name references, own fields, child labels,
        /// then parent labels. The limit contributes only when enabled.
        /// </summary>
        public void CollectColumnNames(List<string> refColumnNames)
        {
            ObjectName.CollectColumnNames(refColumnNames);
            refColumnNames.AddRange(this.FieldNames);
            Children.CollectColumnNames(refColumnNames);
            Parents.CollectColumnNames(refColumnNames);

            if (UseFirstObjects)
            {
                FirstObjects.CollectColumnNames(refColumnNames);
            }
        }

        public void CollectParameterNames(List<string> refParameterNames)
        {
            ObjectName.CollectParameterNames(refParameterNames);

            if (UseFilter)
            {
                // Parameter references inside the filter text count only while the filter is on,
                // so leftover text in a disabled filter adds no parameter names.
                refParameterNames.AddRange(ParameterTextTemplate.CollectParamNamesFromText(Filter));
            }

            if (UseFirstObjects)
            {
                FirstObjects.CollectParameterNames(refParameterNames);
            }
        }

        public void Read(XElement data)
        {
            ObjectName.Read(data.Element("objectName"));
            FieldNames.Read(data.Element("Fields"));
            Parents.Read(data.Element("Parents"));
            Children.Read(data.Element("Children"));

            // Both switches fall back to false when their attribute is missing. Filter is read
            // whatever UseFilter says, so filter text survives while the filter is turned off.
            UseFirstObjects = data.GetXAttributeBoolValue("useFirstObjects", false);
            UseFilter = data.GetXAttributeBoolValue("useFilter", false);
            Filter = data.GetXAttributeValue("filter");

            if (UseFirstObjects)
            {
                // The firstObjects element is read only when the limit is on. This matches Save,
                // which writes it only in that case.
                FirstObjects.Read(data.Element("firstObjects"));
            }
        }

        public XElement Save(string name)
        {
            // The filter attribute is written even when UseFilter is false, so turning the filter
            // off and back on keeps its text across a save and reload.
            var res = new XElement(name,
                        ObjectName.Save("objectName"),
                        XmlUtil.CreateAttribute("useFirstObjects", UseFirstObjects),
                        XmlUtil.CreateAttribute("useFilter", UseFilter),
                        XmlUtil.CreateAttribute("filter", Filter),
                        FieldNames.Save("Fields"),
                        Parents.Save("Parents"), Children.Save("Children"));

            if (UseFirstObjects)
            {
                res.Add(FirstObjects.Save("firstObjects"));
            }

            return res;
        }

        public SalesforceQuery Clone()
        {
            return new SalesforceQuery()
            {
                ObjectName = ObjectName.Clone(),
                FieldNames = FieldNames.Clone(),
                Parents = Parents.Clone(),
                Children = Children.Clone(),
                UseFilter = UseFilter, 
                Filter = Filter,
                UseFirstObjects = UseFirstObjects,
                FirstObjects = FirstObjects.Clone()
            };
        }

        public void GenerateDocumentation(Step step)
        {
            var paragraph = step.AddParagraph("select from Salesforce object " + ObjectName.ToString("#008CC2", "", false, String.Empty) + " ");

            if (UseFilter)
            {
                paragraph.AddText("filtered by " + Filter.InDoubleQuotes() + " ");
            }

            if (UseFirstObjects)
            {
                // For the FirstValue limit type the sentence names FirstObjects.Value through
                // ColumnName instead of a count. For other types, ToQuantityString builds the "top
                // … objects" phrase.
                if (FirstObjects.Type == TypifiedNumberType.FirstValue)
                {
                    paragraph.AddText(" with limit of " + FirstObjects.Value.ColumnName() + " ");
                }
                else
                {
                    paragraph.AddText(" with " + FirstObjects.ToQuantityString("top", "objects") + " ");
                }
            }

            // Fields are listed as own fields, then child labels, then parent labels, the same
            // order CollectColumnNames uses. The heading and list are added only when this
            // combined list has entries.
            List<string> allFields = new List<string>(FieldNames);
            allFields.AddRange(Children.GetFieldNames());
            allFields.AddRange(Parents.GetFieldNames());

            if (!allFields.IsListNullOrEmpty())
            {
                step.AddParagraph("Include following fields:");
                step.Items.Add(new Documentation.List(ListType.Unordered, allFields));
            }
        }
    }
}
