/*
 * Holds an action's optional shared Power BI workspace setting and carries it through validation,
 * name collection, XML reading and saving, cloning and documentation. Every method touches
 * SharedWorkspaceName only when UseSharedWorkspace is true. A name entered while the flag is off
 * is therefore neither validated nor saved, and it is gone after a save and reload.
 */
namespace Morph.CSContracts.Actions
{
	using System;
	using System.Collections.Generic;
	using System.Xml.Linq;
	using Morph.CSContracts.Documentation;
	using Morph.CSContracts.Errors;
	using Morph.CSContracts.Parameters;
	using Morph.CSContracts.Util;

	public class PowerBiWorkspaceDefinition
    {
        private bool useSharedWorkspace;
        /// <summary>
        /// Starts as an empty text-type value so the property is not null on a new instance, even
        /// before Read runs.
        /// </summary>
        private TypifiedText sharedWorkspaceName = new TypifiedText(TypifiedTextType.Text);

        public PowerBiWorkspaceDefinition()
        {
	        UseSharedWorkspace = false;
        }

        public bool UseSharedWorkspace
        {
	        get => useSharedWorkspace;
	        set => useSharedWorkspace = value;
        }

        public TypifiedText SharedWorkspaceName
        {
	        get => sharedWorkspaceName;
	        set => sharedWorkspaceName = value;
        }


        public void ValidateProperties(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
        {
	        if (UseSharedWorkspace)
	        {
		        // The true argument marks the name as required once the shared workspace is
		        // switched on.
		        SharedWorkspaceName.ValidateProperties(res, Strings.SharedWorkspaceName, true, parameters, metaDataset);
	        }
        }

        public void CollectColumnNames(List<string> refColumnNames)
        {
	        if (UseSharedWorkspace)
	        {
		        SharedWorkspaceName.CollectColumnNames(refColumnNames);
	        }
        }

        public void CollectParameterNames(List<string> refParameterNames)
        {
	        if (UseSharedWorkspace)
	        {
		        SharedWorkspaceName.CollectParameterNames(refParameterNames);
	        }
        }

        public void Read(XElement data)
        {
	        // A null element leaves the constructor defaults in place: the flag stays false and
	        // the name stays empty.
	        if (data != null)
	        {
		        UseSharedWorkspace = XmlUtil.GetXAttributeBoolValue(data, "UseSharedWorkspace", false);

		        if (UseSharedWorkspace)
		        {
			        SharedWorkspaceName.Read(data.Element("SharedWorkspaceName"));
		        }
	        }
        }

        public XElement Save(string name)
        {
	        var res = new XElement(name);

	        res.Add(XmlUtil.CreateAttribute("UseSharedWorkspace", UseSharedWorkspace));

	        if (UseSharedWorkspace)
	        {
		        res.Add(SharedWorkspaceName.Save("SharedWorkspaceName"));
	        }

	        return res;
        }

        public PowerBiWorkspaceDefinition Clone()
        {
	        // The name is cloned so the copy can be edited without changing this instance.
	        var res = new PowerBiWorkspaceDefinition()
	        {
		        UseSharedWorkspace = UseSharedWorkspace,
				SharedWorkspaceName = SharedWorkspaceName.Clone()
	        };

	        return res;
        }

        public void GenerateDocumentation(Step step)
        {
	        if (UseSharedWorkspace)
	        {
		        // Nothing is added to the step when the shared workspace is off.
		        step.AddParagraph("Use the shared Power BI workspace \"" + SharedWorkspaceName.ToString("", Strings.SharedWorkspaceName, false, String.Empty) + "\" if it exists, otherwise create it and use it.");
	        }
        }
    }
}
