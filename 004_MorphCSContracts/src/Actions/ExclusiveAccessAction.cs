using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Acquires and releases exclusive access to a resource.
    /// </summary>
    [DisplayName("Start/finish exclusive access")]
    [HelpTopic("exclusiveaccess")]
    [MiniHelp("Ensure exclusive access to a resource.")]
    [ActionCategory("Workflow", new[] { "Internal" })]
    [ActionCapability(ActionCapability.Mutex)]
    [ActionCapability(ActionCapability.Wait)]
    public class ExclusiveAccessAction: ActionBase
    {
        // The enum's zero value applies until ReadOverride runs, which falls back to Start when
        // the attribute is absent.
        private ExclusiveAccessMode fMode;
        private TypifiedText fResourceName = new TypifiedText(TypifiedTextType.Text);

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ExclusiveAccessAction"/> class.
        /// </summary>
        public ExclusiveAccessAction() : base(1, 1)
        {
        }

        /// <summary>
        /// Determines what type of action this is: starting or finishing exclusive access.
        /// </summary>
        public ExclusiveAccessMode Mode
        {
            get { return fMode; }
            set { fMode = value; }
        }

        /// <summary>
        /// Name of the resource to acquire exclusive right to.
        /// </summary>
        public TypifiedText ResourceName
        {
            get { return fResourceName; }
            set { fResourceName = value; }
        }

        /// <summary>
        /// Validates the properties.
        /// </summary>
        /// <param name="res">The error list.</param>
        protected override void ValidatePropertiesOverride(
            ErrorCollection res)
        {
            // Only the resource name is validated; Mode is not checked here.
            ResourceName.ValidateProperties(res, dw.alr(14746652), true,
                Module.Parameters, FirstInput);
        }

        /// <summary>
        /// Gets the description of the command. Returns null if the properties are not valid.
        /// </summary>
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // Any mode other than Start is described as finishing. The same word pair is
                    // used by ImageNameSuffix and GenerateDocumentation, so the three must stay in
                    // step.
                    string action = Mode == ExclusiveAccessMode.Start ? dw.alr(14746749) : dw.alr(14746736);
                    return $"{action}{dw.alr(14746697)}{ResourceName}";
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the command causes side effects (true), or not (false).
        /// </summary>
        /// <value><c>true</c> if causes side effects; otherwise, <c>false</c>.</value>
        public override bool CausesSideEffects
        {
            get
            {
                // Both starting and finishing change whether the resource is held. This is
                // therefore true for either Mode and, unlike ExcelCommandAction, even when the
                // step is skipped.
                return true;
            }
        }

        /// <summary>
        /// Gets the suffix for the name of the picture to attach to the action's icon.
        /// </summary>
        /// <value>The picture name suffix to be used when attaching an icon.</value>
        public override string ImageNameSuffix
        {
            get
            {
                // The mode-specific icon is used only while the output is valid; otherwise the
                // base suffix applies.
                return IsOutputValid
                           ? Mode == ExclusiveAccessMode.Start ? dw.alr(14746749) : dw.alr(14746736)
                           : base.ImageNameSuffix;
            }
        }

        /// <summary>
        /// Collects the column names.
        /// </summary>
        public override void CollectColumnNames()
        {
            ResourceName.CollectColumnNames(RefColumnNames);
        }

        /// <summary>
        /// Collects the parameter names.
        /// </summary>
        public override void CollectParameterNames()
        {
            ResourceName.CollectParameterNames(RefParameterNames);
        }

        /// <summary>
        /// Reads this instance from the specified persistent data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void ReadOverride(XElement data)
        {
            // A missing mode attribute reads as Start.
            Mode = XmlUtil.GetXAttributeEnumValue(data,
                dw.alr(14768117), ExclusiveAccessMode.Start);
            ResourceName.Read(data.Element(dw.alr(14746795)));
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public override XElement Save(string name)
        {
            XElement data = base.Save(name);
            data.Add(
                XmlUtil.CreateAttribute(dw.alr(14768117), Mode),
                ResourceName.Save(dw.alr(14746795))
                );
            return data;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public override ActionBase Clone()
        {
            var clone = Clone<ExclusiveAccessAction>();
            clone.Mode = Mode;
            // ResourceName is cloned so that editing the copy's name never alters this action;
            // Mode is a value and is copied directly.
            clone.ResourceName = ResourceName.Clone();
            return clone;
        }

        /// <summary>
        /// Generates documentation for the user in step.
        /// </summary>
        /// <param name="step">The step.</param>
        /// <param name="sharedDataConnectors">List of data connectors shared at a higher level (jobs or a section); use this only if IsPivot is true.</param>
        public override void GenerateDocumentation(
            Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            string strAction = Mode == ExclusiveAccessMode.Start ? dw.alr(14746749) : dw.alr(14746736);
            step.Description
                .AddText(strAction + dw.alr(14746697) +
                         ResourceName.ToString(string.Empty, dw.alr(14746814), false, string.Empty));
        }
    }
}
