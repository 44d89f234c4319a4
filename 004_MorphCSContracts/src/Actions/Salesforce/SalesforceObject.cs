/*
 * Describes one related Salesforce object by three things: its object name, the relationship it is
 * reached through, and the fields chosen from it. It can be read from and saved to XML, validated
 * and cloned. SalesforceObjectCollection keys these objects by relationship and object name,
 * refuses a second object with the same key, and flattens their fields into "relationship field"
 * labels used for column lists and documentation. SalesforceObjectComparer treats two objects as
 * equal when their names match and their chosen fields match in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Errors;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Actions.Salesforce
{
    public class SalesforceObject : IXmlPersistable
    {
        private string objectName = String.Empty;
        private string relationshipName = String.Empty;
        private StringCollection fieldNames = new StringCollection();

        public SalesforceObject() { }

        public SalesforceObject(string objectName, string relationshipName)
        {
            ObjectName = objectName;
            RelationshipName = relationshipName;
        }

        public string ObjectName { get { return objectName; } set { objectName = value; } }

        public string RelationshipName { get { return relationshipName; } set { relationshipName = value; } }

        public StringCollection FieldNames { get { return fieldNames; } set { fieldNames = value; } }

        public void ValidateProperties(ErrorCollection res)
        {
            // Validation only adds to res and never throws; an object with no field names adds one
            // message that names the object.
            if (FieldNames.IsListNullOrEmpty())
            {
                res.Add("Please specify at least one Salesforce field under '" + ObjectName + "' object.");
            }
        }

        public void Read(XElement data)
        {
            ObjectName = data.GetXAttributeValue("objectName");
            RelationshipName = data.GetXAttributeValue("relationshipName");
            // Field names come from a child element called Fields, the same name Save writes, so
            // the two names must stay in step for a saved object to load back.
            FieldNames.Read(data.Element("Fields"));
        }

        public XElement Save(string name)
        {
            return new XElement(name,
                XmlUtil.CreateAttribute("objectName", ObjectName), XmlUtil.CreateAttribute("relationshipName", RelationshipName),
                FieldNames.Save("Fields"));
        }

        public SalesforceObject Clone()
        {
            return new SalesforceObject()
            {
                ObjectName = ObjectName,
                RelationshipName = RelationshipName,
                FieldNames = FieldNames.Clone()
            };
        }
    }

    public class SalesforceObjectCollection : XmlPersistableKeyedCollection<string, SalesforceObject>
    {
        public SalesforceObjectCollection()
            : base()
        {
        }

        public SalesforceObjectCollection(IEnumerable<SalesforceObject> items)
            : base()
        {
            AddRange(items);
        }

        protected override string ElementName
        {
            get { return "SalesforceObject"; }
        }

        /// <summary>
        /// The key joins relationship name and object name with a dot. For example, relationship
        /// "Owner" with object "User" gives "Owner.User", so two entries clash only when both parts
        /// match.
        /// </summary>
        protected override string GetKeyForItem(SalesforceObject item)
        {
            return item.RelationshipName + "." + item.ObjectName;
        }

        protected override void InsertItem(int index, SalesforceObject item)
        {
            // Any insertion reaching this override checks the key first and throws a plain
            // Exception if it is already present, before the base collection stores the item.
            if (KeyExists(GetKeyForItem(item)))
            {
                throw new Exception("An object with the same relationship name has already been specified.");
            }

            base.InsertItem(index, item);
        }

        public void ValidateProperties(ErrorCollection res)
        {
            foreach (var item in this)
            {
                item.ValidateProperties(res);
            }
        }

        public void CollectColumnNames(List<string> refColumnNames)
        {
            // Appends to the caller's list instead of returning a new one, so these labels
            // accumulate after whatever names the caller collected before.
            refColumnNames.AddRange(GetFieldNames());
        }

        public List<string> GetFieldNames()
        {
            List<string> names = new List<string>();

            foreach (var objItem in this)
            {
                foreach (var fieldItem in objItem.FieldNames)
                {
                    // Each label joins relationship name and field with a space. For example,
                    // relationship "Owner" with fields "Name" and "Email" yields "Owner Name" and
                    // "Owner Email", in object order and then field order.
                    names.Add(objItem.RelationshipName + " " + fieldItem);
                }
            }

            return names;
        }

        public SalesforceObjectCollection Clone()
        {
            return new SalesforceObjectCollection(this.Select(x => x.Clone()));
        }
    }

    // This comparer only checks the object & relationship names and fields that were specified (not all available)
    public class SalesforceObjectComparer: IEqualityComparer<SalesforceObject>
    {
        public bool Equals(SalesforceObject x, SalesforceObject y)
        {
            //Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return false;

            // Field lists must match element by element in the same order, so ["Id","Name"] and
            // ["Name","Id"] are unequal. If either argument is null the result is false, and that
            // includes two nulls.
            return x.ObjectName == y.ObjectName && x.RelationshipName == y.RelationshipName && x.FieldNames.SequenceEqual(y.FieldNames);
        }
 
        public int GetHashCode(SalesforceObject obj)
        {
            int objectNameHashCode = obj.ObjectName == null ? 0 : obj.ObjectName.GetHashCode();
            int relationshipNameHashCode = obj.RelationshipName == null ? 0 : obj.RelationshipName.GetHashCode();
 
            // Only the two names feed the hash, not the fields. Objects that differ only in fields
            // share a hash but still fail Equals. A null name contributes 0.
            return objectNameHashCode ^ relationshipNameHashCode;
        }
    }
}
