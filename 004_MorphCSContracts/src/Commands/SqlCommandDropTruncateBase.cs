/*
 * Shared state for table-level SQL commands that act on one existing table, such as
 * SqlCommandDrop: a TableName and what to do when the table is missing, with validation, parameter
 * collection and XML persistence done once here.
 */
namespace Morph.CSContracts.Commands
{
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using System.Collections.Generic;
    using System.Xml.Linq;

    public abstract class SqlCommandDropTruncateBase : SqlCommandBase
    {
        public SqlCommandDropTruncateBase(SqlCommandAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Unlike the other commands' table names, this one is created without an explicit
        /// TypifiedTextType, so it starts with TypifiedText's default.
        /// </summary>
        public TypifiedText TableName { get; set; } = new();
        public SqlDropTruncateNoTableAction NoTableAction { get; set; }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.TableName.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, Morph.CSContracts.Parameters.ParameterCollection parameters)
        {
            this.TableName.ValidateProperties(res, nameof(this.TableName), true, parameters);
        }

        public override void Read(XElement data)
        {
            this.TableName.Read(data.Element(nameof(this.TableName)));
            // An absent NoTableAction attribute falls back to Fail.
            this.NoTableAction = XmlUtil.GetXAttributeEnumValue(data, nameof(this.NoTableAction), SqlDropTruncateNoTableAction.Fail);
        }

        public override XElement Save(string name)
        {
            var output = new XElement(name);
            // TableName is saved as a child element and NoTableAction as an attribute, the same
            // shapes Read expects.
            output.Add(
                this.TableName.Save(nameof(this.TableName)),
                XmlUtil.CreateAttribute(nameof(this.NoTableAction), this.NoTableAction));
            return output;
        }
    }
}
