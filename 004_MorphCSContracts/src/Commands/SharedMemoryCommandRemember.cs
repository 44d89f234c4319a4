/*
 * Describes a shared-memory step that stores a value under a key, and carries it through
 * validation, XML persistence, cloning and documentation. Key and Value are TypifiedText objects,
 * and every column-name, parameter-name, validation, read and save call is forwarded to both of
 * them in the same Key-then-Value order. KeyExistsOption is kept beside them as a plain enum.
 */
namespace Morph.CSContracts.Commands
{
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Attributes;
    using Morph.CSContracts.Capabilities;
    using Morph.CSContracts.Errors;
    using Morph.CSContracts.Util;
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    [HelpTopic("sharedmemory-remember")]
    [ActionCapability(ActionCapability.RememberValue)]
    public class SharedMemoryCommandRemember : SharedMemoryCommandBase
    {
        public SharedMemoryCommandRemember(SharedMemoryAction action)
            : base(action)
        {
        }

        public TypifiedText Key { get; set; } = new(TypifiedTextType.Text);
        public TypifiedText Value { get; set; } = new(TypifiedTextType.Text);
        public SharedMemoryRememberKeyExistsOption KeyExistsOption { get; set; }

        /// <summary>
        /// Appends into the caller's list rather than returning one, so names from Key and Value
        /// accumulate alongside whatever the caller already gathered; duplicates are not removed
        /// here.
        /// </summary>
        public override void CollectColumnNames(List<string> refColumnNames)
        {
            this.Key.CollectColumnNames(refColumnNames);
            this.Value.CollectColumnNames(refColumnNames);
        }

        public override void CollectParameterNames(List<string> refParameterNames)
        {
            this.Key.CollectParameterNames(refParameterNames);
            this.Value.CollectParameterNames(refParameterNames);
        }

        public override void ValidateProperties(ErrorCollection res, Morph.CSContracts.Parameters.ParameterCollection parameters)
        {
            // Key and Value differ only in the boolean flag passed, so the two fields are checked
            // under different settings; both use the same parameters and the base class's
            // FirstInput.
            this.Key.ValidateProperties(res, nameof(this.Key), true, parameters, this.FirstInput);
            this.Value.ValidateProperties(res, nameof(this.Value), false, parameters, this.FirstInput);
        }

        public override string GetDescription()
        {
            return $"Remember value {this.Value.ToString()} with key {this.Key.ToString()}";
        }

        public override void Read(XElement data)
        {
            this.Key.Read(data.Element(nameof(this.Key)));
            this.Value.Read(data.Element(nameof(this.Value)));
            // An absent KeyExistsOption attribute falls back to UpdateValue, so XML without it
            // loads as UpdateValue.
            this.KeyExistsOption = XmlUtil.GetXAttributeEnumValue(data, nameof(this.KeyExistsOption), SharedMemoryRememberKeyExistsOption.UpdateValue);
        }

        public override XElement Save(string name)
        {
            return new XElement(
                name,
                this.Key.Save(nameof(this.Key)),
                this.Value.Save(nameof(this.Value)),
                XmlUtil.CreateAttribute(nameof(this.KeyExistsOption), this.KeyExistsOption));
        }

        /// <summary>
        /// The copy is bound to the supplied action and gets Clone() results for Key and Value
        /// instead of the same references.
        /// </summary>
        public override SharedMemoryCommandBase Clone(SharedMemoryAction action)
        {
            return new SharedMemoryCommandRemember(action)
            {
                Key = this.Key.Clone(),
                Value = this.Value.Clone(),
                KeyExistsOption = this.KeyExistsOption
            };
        }

        public override void GenerateDocumentation(Morph.CSContracts.Documentation.Step step)
        {
            step.Description.AddText($@"Remember value {this.Value.ToString()} with key {this.Key.ToString()}.");
            // The option's enum description is lowercased so it reads naturally mid-sentence.
            step.AddParagraph($@"Overwriting existing stored values with the same key is {this.KeyExistsOption.GetEnumDescription().ToLower()}.");
        }
    }
}
