/*
 * Describes a call target that is either a module of the current project, named by a TypifiedText,
 * or another project file, named by a TypifiedPath, and Type picks which of the two fields every
 * method uses. ValidateProperties checks the chosen field and reports a unit that calls itself,
 * while Read and Save persist only that field as a child element. GetCallableUnit resolves the
 * target to a Module from the project's module list or to a freshly loaded Project, and
 * GetCallableUnitParameters returns the parameters of that unit. The remaining members render the
 * target as names, descriptions and documentation text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
    public class CallableUnitDefinition : IXmlPersistable
    {
        public CallableUnitDefinition()
        { }

        /// <summary>
        /// Read falls back to Module as well when the "type" attribute is missing, so this default
        /// and the loaded default agree.
        /// </summary>
        private CallableUnitType m_type = CallableUnitType.Module; // must have a default or XML won't save and load correctly if the user doesn't specify one.
        public CallableUnitType Type { get { return m_type; } set { m_type = value; } }

        /// <summary>
        /// Both fields are always allocated, even though only the one matching Type is used; Clone
        /// and Equals still cover both.
        /// </summary>
        TypifiedText m_module_name = new TypifiedText();
        public TypifiedText ModuleName { get { return m_module_name; } set { m_module_name = value; } }

        TypifiedPath m_project_file_name = new TypifiedPath();
        public TypifiedPath ProjectFileName { get { return m_project_file_name; } set { m_project_file_name = value; } }

        /// <summary>
        /// Only the field for the current Type adds names; an unknown Type adds nothing.
        /// </summary>
        public void CollectParameterNames(List<string> names)
        {
            switch (Type)
            {
                case CallableUnitType.Module:
                    ModuleName.CollectParameterNames(names);
                    break;

                case CallableUnitType.Project:
                    ProjectFileName.CollectParameterNames(names);
                    break;
            }
        }

        /// <summary>
        /// sameUnitMessage gets "module" or "project" substituted for {0}, so the default yields "A
        /// module can't call itself." for a self-call.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, Module module, Project proj, string sameUnitMessage = "A {0} can't call itself.")
        {
            switch (Type)
            {
                case CallableUnitType.Module:
                    {
                        string fieldName = "Action call module";
                        ModuleName.ValidateProperties(res, fieldName, true, module.Parameters);
                        // The self-call check uses the resolved name, so a parameter-driven name
                        // is compared by its current value; a name that cannot be resolved skips
                        // the check.
                        string callableModuleName = ModuleName.SafeGetTextValue(module.Parameters);

                        // Case-insensitive comparison: module "Import" calling ModuleName "import"
                        // is reported as calling itself.
                        if ((!(string.IsNullOrEmpty(callableModuleName))) && (StringUtil.AreStringsEqualCaseInsensitive(callableModuleName, module.Name)))
                        {
                            res.AddError(new InvalidPropertyValueError(fieldName, string.Format(sameUnitMessage, "module")));
                        }
                    }
                    break;

                case CallableUnitType.Project:
                    {
                        string fieldName = "Action call project";
                        ProjectFileName.ValidateProperties(res, fieldName, true, proj, module.Parameters, null, true);
                        // The resolved path of the called project is compared with the current
                        // project's file path.
                        string callableProjectFileName = MorphUtil.SafeGetTypifiedPathValue(ProjectFileName, proj, module.Parameters, true);

                        // A project with no FilePath skips the self-call check, because there is
                        // nothing to compare against.
                        if ((!(string.IsNullOrEmpty(proj.FilePath))) && (StringUtil.AreStringsEqualCaseInsensitive(callableProjectFileName, proj.FilePath)))
                        {
                            res.AddError(new InvalidPropertyValueError(fieldName, string.Format(sameUnitMessage, "project")));
                        }
                    }
                    break;
            }

        }

        #region Read and Save

        public void Read(XElement data)
        {
            // Only the child element for the chosen Type is read; the other field keeps whatever
            // value it already had.
            Type = XmlUtil.GetXAttributeEnumValue<CallableUnitType>(data, "type", CallableUnitType.Module);
            switch (Type)
            {
                case CallableUnitType.Module:
                    ModuleName.Read(data.Element("module_name"));
                    break;

                case CallableUnitType.Project:
                    ProjectFileName.Read(data.Element("project_file"));
                    break;
            }
        }

        public XElement Save(string name)
        {
            // Save writes the type attribute plus only the active field, so the inactive field is
            // lost on a save and reload even though Clone and Equals include it.
            XElement data = new XElement(name, XmlUtil.CreateAttribute("type", Type));

            switch (Type)
            {
                case CallableUnitType.Module:
                    data.Add(ModuleName.Save("module_name"));
                    break;

                case CallableUnitType.Project:
                    data.Add(ProjectFileName.Save("project_file"));
                    break;
            }

            return (data);
        }

        #endregion Read and Save

        /// <summary>
        /// Each typified value is cloned rather than shared, so editing the copy's module name or
        /// path leaves the original untouched.
        /// </summary>
        public CallableUnitDefinition Clone()
        {
            return (new CallableUnitDefinition()
                {
                    Type = this.Type,
                    ModuleName = this.ModuleName.Clone(),
                    ProjectFileName = this.ProjectFileName.Clone()
                });
        }

        /// <summary>
        /// Both fields are compared regardless of Type, so two Module definitions with the same
        /// module name but different unused project paths are not equal.
        /// </summary>
        public bool Equals(CallableUnitDefinition other)
        {
            if (other == null)
            {
                return (false);
            }

            return ((Type == other.Type) && (ModuleName.Equals(other.ModuleName)) && (ProjectFileName.Equals(other.ProjectFileName)));
        }

        /// <summary>
        /// Returns an empty string for any Type other than Project or Module.
        /// </summary>
        public string TypeName
        {
            get
            {
                switch (Type)
                {
                    case CallableUnitType.Project:
                        return ("Project");

                    case CallableUnitType.Module:
                        return ("Module");
                }

                return (string.Empty);
            }
        }

        /// <summary>
        /// The project path is rendered through ToString(true, "project"), while a module name uses
        /// its plain ToString.
        /// </summary>
        public string UnitName
        {
            get
            {
                switch (Type)
                {
                    case CallableUnitType.Project:
                        return ProjectFileName.ToString(true, "project");

                    case CallableUnitType.Module:
                        return ModuleName.ToString();
                }

                return (string.Empty);
            }
        }

        /// <summary>
        /// For example, a module named "Load" gives "Run module: " followed by the UnitName of that
        /// module.
        /// </summary>
        public string Description
        {
            get
            {
                switch (Type)
                {
                    case CallableUnitType.Project:
                        return ("Run project: " + UnitName);

                    case CallableUnitType.Module:
                        return ("Run module: " + UnitName);
                }

                return (string.Empty);
            }
        }

        public object GetCallableUnit(ActionBase action)
        {
            // FirstInput is a ModelMetaDataset, which passes as the MetaDataset as it is.
            return (GetCallableUnit(action.Project, action.Module.Parameters, action.FirstInput));
        }

        /// <summary>
        /// Returns an object that callers must test as Module or Project; the result is null for a
        /// Type outside the two handled cases.
        /// </summary>
        public object GetCallableUnit(Project proj, ParameterCollection parameters, MetaDataset mds)
        {
            switch (Type)
            {
                case CallableUnitType.Module:
                    {
                        // The module name is resolved against the given parameters and then looked
                        // up in the current project's modules.
                        string moduleName = this.ModuleName.GetTextValue(parameters);
                        object cu = proj.Modules.FindByKey(moduleName);
                        return (cu);
                    }

                case CallableUnitType.Project:
                    {
                        // Project case reads a new Project from the absolute path on every call,
                        // so repeated calls return separate instances.
                        string projectFileName = ProjectFileName.GetAbsolutePathValue(proj, parameters, mds);
                        Project callableProject = new Project();
                        callableProject.ReadFile(projectFileName, true);
                        return (callableProject);
                    }
            }

            return (null);
        }

        public ParameterCollection GetCallableUnitParameters(ActionBase action)
        {
            return (GetCallableUnitParameters(action.Project, action.Module.Parameters, action.FirstInput));
        }

        /// <summary>
        /// Resolves the unit, then tries Module before Project; a called project contributes the
        /// parameters of its StartModule, and anything else yields null.
        /// </summary>
        public ParameterCollection GetCallableUnitParameters(Project proj, ParameterCollection parameters, MetaDataset mds)
        {
            object cu = GetCallableUnit(proj, parameters, mds);

            Module callableModule = cu as Module;
            if (callableModule != null)
            {
                return (callableModule.Parameters);
            }

            Project callableProject = cu as Project;
            if (callableProject != null)
            {
                return (callableProject.StartModule.Parameters);
            }

            return (null);
        }

        /// <summary>
        /// A non-empty append is given a leading space. For example, prepend "Run" and append
        /// "after import" for a literal module produce "Run module ", the module name element, then
        /// " after import".
        /// </summary>
        public void GenerateDocumentation(Paragraph p, string prepend = "Run", string append = "")
        {
            if (!string.IsNullOrEmpty(append))
            {
                append = StringUtil.PrependIfNotStartsWith(append, " ");
            }
            
            switch (Type)
            {
                case CallableUnitType.Project:
                    {
                        string desc = prepend + " project ";
                        // A parameter-defined path is written as one text run, "defined by" and
                        // the parameter; a literal path is added as a separate file-name element.
                        if (ProjectFileName.Type == TypifiedPathType.Parameter)
                        {
                            desc += "defined by " + ProjectFileName.ToString(false, "project");
                            p.AddText(desc + append);
                        }
                        else
                        {
                            p.AddText(desc);
                            p.AddFileName(ProjectFileName.ToString(false, "project"));
                            if (!string.IsNullOrEmpty(append))
                            {
                                p.AddText(append);
                            }
                        }
                    }
                    break;

                case CallableUnitType.Module:
                    {
                        string desc = prepend + " module ";
                        // Same split for modules: a parameter-defined name stays plain text, a
                        // literal name becomes a module-name element.
                        if (ModuleName.Type == TypifiedTextType.Parameter)
                        {
                            desc += "defined by " + ModuleName.ToString();
                            p.AddText(desc + append);
                        }
                        else
                        {
                            p.AddText(desc);
                            p.AddModuleName(ModuleName.Value, true);
                            if (!string.IsNullOrEmpty(append))
                            {
                                p.AddText(append);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
