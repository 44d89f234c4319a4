/*
 * Defines an import action that reads a project file and returns its metadata as a table. The
 * output is either the project's own properties as key-value rows or a list of its connectors,
 * parameters, modules, groups, tables, actions or to-do items. MetadataType picks the output;
 * GetColumnNames builds the column list from it, and that list feeds column collection and
 * documentation. For modules, groups and tables, DependencyTypes can add dependency columns.
 * CanIncludeDependencies gates this in reading, saving, column building and documentation, and
 * GetNotApplicableDependencyTypes drops the dependency kinds that cannot apply to the chosen type.
 */
namespace Morph.CSContracts.Actions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Linq;
	using Morph.CSContracts.Attributes;
	using Morph.CSContracts.Capabilities;
	using Morph.CSContracts.Documentation;
	using Morph.CSContracts.Errors;
	using Morph.CSContracts.Util;
	using DataConnectors;
	using Morph.CSContracts.Parameters;
	using Paragraph = Documentation.Paragraph;

	[DisplayName("Project metadata")]
	[HelpTopic("projectmetadata")]
	[MiniHelp("Generate lists of actions, connectors, parameters, and similar metadata of one or multiple TordaNix projects.")]
	[ActionCategory("Import", "File")]
	[ActionCapability(ActionCapability.ObtainMetadata)]
	public class ProjectMetadataAction : ActionBase, IActionWithInputFile, IActionWithPathDependencies
	{
		#region Constructors
		public ProjectMetadataAction() : base(1, 1)
		{
			// The input file definition is created with this action as its owner; Clone later
			// gives the copy's definition the copy as its owner.
			this.InputFileDefinition = new InputFileDefinition(this);
		}

		#endregion

		#region Properties

		private InputFileDefinition inputFileDefinition;

		public InputFileDefinition InputFileDefinition
		{
			get
			{
				return inputFileDefinition;
			}

			set
			{
				inputFileDefinition = value;
			}
		}

		private ProjectMetadataType metadataType;

		public ProjectMetadataType MetadataType
		{
			get
			{
				return this.metadataType;
			}

			set
			{
				this.metadataType = value;
			}
		}

		/// <summary>
		/// Starts empty, so a project saved without dependency data, or a type that cannot hold
		/// dependencies, yields no dependency columns.
		/// </summary>
		private DependencyTypeCollection dependencyTypes = new DependencyTypeCollection();

		public DependencyTypeCollection DependencyTypes
		{
			get
			{
				return dependencyTypes;
			}

			set
			{
				dependencyTypes = value;
			}
		}

		protected override void ValidatePropertiesOverride(ErrorCollection res)
		{
			InputFileDefinition.ValidateProperties(res, Project, Module.Parameters, FirstInput);
		}

		public override string Description
		{
			get
			{
				if (ArePropertiesValid)
				{
					// The Project type reads key-value properties, so it gets its own wording
					// instead of the list-of-columns sentence.
					if (MetadataType == ProjectMetadataType.Project)
					{
						return Strings.ReadTheProperties + InputFileDefinition.ToString(true);
					}
					return Strings.ListOfTheT + GetMetadataTypeDescription() + Strings.ColumnsInATableDerivedFromTordaNixProject + InputFileDefinition.ToString(true);
				}
				else
				{
					return null;
				}
			}
		}

		public override InputOutputDescription InputOutputDescription
		{
			get
			{
				// When the file definition is invalid, this falls back to an entry with an empty
				// value so the input label still shows.
				if (InputFileDefinition.ArePropertiesValid(Project, Module.Parameters, FirstInput))
				{
					return InputFileDefinition.ToInputOutputDescription(Strings.InputProject);
				}
				else
				{
					return new InputOutputDescription(Strings.InputProject, String.Empty, false);
				}
			}
		}

		public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
		{
			return PathInfo.FromInputFileDefinition(this.InputFileDefinition, this.Project, parameters, base.FirstInput, DependencyKind.Inbound);
		}

		#region IHasPaths Members

		public override void CollectColumnNames()
		{
			InputFileDefinition.CollectColumnNames(this.RefColumnNames);
			// The output column names are counted as referenced columns too, alongside any the
			// file definition references.
			this.RefColumnNames.AddRange(GetColumnNames());
		}

		public override void CollectParameterNames()
		{
			InputFileDefinition.CollectParameterNames(this.RefParameterNames);
		}

		#endregion

		#region Reading and Writing

		public override void ReadOverride(XElement data)
		{
			InputFileDefinition.Read(data.Element(Strings.InputFileDefinition));

			MetadataType = XmlUtil.GetXAttributeEnumValue(data, "MetadataType", 
				ProjectMetadataType.Project);

			// Dependencies are read only for the three types that support them and only when the
			// element exists; otherwise the collection keeps its current contents.
			if (CanIncludeDependencies(MetadataType) && data.Element(Strings.DependencyTypes) != null)
			{
				DependencyTypes.Read(data.Element(Strings.DependencyTypes));
			}
		}

		public override XElement Save(string name)
		{
			var res = base.Save(name);

			res.Add(InputFileDefinition.Save(Strings.InputFileDefinition));
			res.Add(XmlUtil.CreateAttribute(Strings.MetadataType, MetadataType));

			// Mirrors ReadOverride: dependency data is written only for types that can use it.
			if (CanIncludeDependencies(MetadataType))
			{
				res.Add(DependencyTypes.Save(Strings.DependencyTypes));
			}

			return res;
		}

		#endregion

		#region Cloning

		public override ActionBase Clone()
		{
			var res = base.Clone<ProjectMetadataAction>();

			// Cloned with the new action as owner so the copy's file definition refers to the
			// copy, not to this instance.
			res.InputFileDefinition = InputFileDefinition.Clone(res);
			res.MetadataType = MetadataType;
			res.DependencyTypes = DependencyTypes.Clone();

			return res;
		}

		#endregion

		#region Documentation

		public override void GenerateDocumentation(Step step,
			Appendices appendices,
			DataConnectorCollection sharedDataConnectors)
		{
			InputFileDefinition.GenerateDocumentation(step, Strings.ForThisProject);

			if (MetadataType == ProjectMetadataType.Project)
			{
				step.AddParagraph("Read the properties of an TordaNix project as key-value pairs.");
			}
			else if (MetadataType == ProjectMetadataType.TodoList)
			{
				// The project's file name, without extension, is shown as a file-name run inside
				// the sentence.
				step.AddParagraph(new Text("Reads \"To-do list\" from the doc table in a doc file of an "), 
					new FileNameText(NixBasedPathUtil.GetFileNameWithoutExtension(InputFileDefinition.FileName.Value)), 
					new Text(" project."));
			}
			else
			{
				step.AddParagraph("List of the " + GetMetadataTypeDescription() + " of an TordaNix project in a table with " +
				                  "the following columns:");
			}

			// Lists the same columns that GetColumnNames produces, including any dependency
			// columns it has already appended.
			step.Items.Add(new List(ListType.Unordered,
				GetColumnNames().Select(
					(s) => EndCapNames(s, Strings.Yes, Strings.No))));

			// Adds a second list built from the selected dependency types.
			if (CanIncludeDependencies(MetadataType))
			{
				step.Items.Add(new Paragraph(Strings.AndPossiblyColumnsDependent));
				step.Items.Add(new List(ListType.Unordered,
					DependencyTypes.ToColumnNames()));
			}
		}

		private string GetMetadataTypeDescription()
		{
			// Passes the enum's integer value less one as the position in this list, so the listed
			// order has to match the enum order of the types it describes.
			return HelperUtil.Choose((int)MetadataType - 1, 
				Strings.ConnectorsLower,
				Strings.ParametersLower, 
				Strings.ModulesLower, 
				Strings.GroupsLower, 
				Strings.TablesLower, 
				Strings.ActionsLower, 
				Strings.ToDoListLower
				);
		}


		#endregion

		#endregion

		#region Other methods

		public List<string> GetColumnNames()
		{
			List<string> res = null;

			// Each metadata type starts from its own fixed column set, and dependency columns are
			// appended after it.
			switch (MetadataType)
			{
				case ProjectMetadataType.Project:
				{
					res = new List<string>
					{
						Strings.PropertyName,
						Strings.PropertyValue,
						Strings.IsExpression,
						Strings.DataType,
						Strings.Label
					};
				}
				break;
				case ProjectMetadataType.Connectors:
				{
					res = new List<string>
					{
						Strings.ConnectorName,
						Strings.ConnectorType,
						Strings.ConnectorDisplayedType,
						Strings.IsShared,
						Strings.PreFunction,
						Strings.PostFunction,
						Strings.MissingOnDiskOnly
					};
				}
				break;
				case ProjectMetadataType.Parameters:
				{
					res = new List<string>
					{
						Strings.ParameterName,
						Strings.DataType,
						Strings.PropertyValue,
						Strings.IsExpression,
						Strings.IsShared,
						Strings.IsPassword,
						Strings.Label
					};
				}
				break;
				case ProjectMetadataType.Actions:
				{
					res = new List<string>
					{
						Strings.ModuleName,
						Strings.ActionType,
						Strings.NativeType,
						Strings.Category,
						Strings.ActionCapability,
						Strings.Notation,
						Strings.ActionSettings,
						Strings.ToolTipActionDescription,
						Strings.DataConnectors,
						Strings.SupportAsDataConnectorProvedPath,
						Strings.Comments,
						Strings.ActionEnabled,
						Strings.EvaluationErrors
					};
				}
				break;
				case ProjectMetadataType.Modules:
				{
					res = new List<string>
					{
						Strings.ModuleName,
						Strings.Comments
					};
				}
				break;
				case ProjectMetadataType.Groups:
				{
					res = new List<string>
					{
						Strings.ModuleName,
						Strings.ActionType,
						Strings.Comments
					};
				}
				break;
				case ProjectMetadataType.Tables :
				{
					res = new List<string>
					{
						Strings.ModuleName,
						Strings.ActionType,
						Strings.NativeType,
						Strings.TableName,
						Strings.Comments
					};
				}
				break;
				case ProjectMetadataType.TodoList :
				{
					res = new List<string>
					{
						Strings.TaskName,
						Strings.TaskDescription,
						Strings.TaskDone,
						Strings.TaskPriority 
					};
				}
				break;
			}

			// Worked example: for Modules with DataConnectors and Tables selected, the base
			// columns ModuleName and Comments get ConnectorName and ConnectorType added. FullName
			// is skipped because Tables is not applicable to Modules, which gives four columns.
			if (CanIncludeDependencies(MetadataType))
			{
				// Not null here, because each of the three types that pass CanIncludeDependencies
				// has an entry in GetNotApplicableDependencyTypes.
				var naDependencyTypes = GetNotApplicableDependencyTypes(MetadataType);

				if (DependencyTypes.Contains(DependencyType.DataConnectors))
				{
					res.Add(Strings.ConnectorName);
					res.Add(Strings.ConnectorType);
				}
				if (DependencyTypes.Contains(DependencyType.Calls))
				{
					res.Add(Strings.JumpAnonymized);
					res.Add(Strings.CallCondition);
					res.Add(Strings.TargetModulePath);
				}
				if (DependencyTypes.Contains(DependencyType.Paths))
				{
					res.Add(Strings.Kind);
				}
				if (DependencyTypes.Contains(DependencyType.Programs))
				{
					res.Add(Strings.ExternalProgram);
				}
				// Tables and Groups are the only dependency kinds filtered by the not-applicable
				// list; the other kinds are added whenever they are selected.
				if (!naDependencyTypes.Contains(DependencyType.Tables)
				    && DependencyTypes.Contains(DependencyType.Tables))
				{
					res.Add(Strings.FullName);
				}
				if (!naDependencyTypes.Contains(DependencyType.Groups)
				    && DependencyTypes.Contains(DependencyType.Groups))
				{
					res.Add(Strings.UsageInModule);
				}
			}

			return res;
		}

		public string Filter
		{
			get
			{
				return Strings.Project;
			}
		}

		public string DefaultExtension
		{
			get
			{
				return Strings.rbproj;
			}
		}

		public string SearchExtensions
		{
			get
			{
				return Strings.rbprojSemicolonrbdataset;
			}
		}
		#endregion

		/// <summary>
		/// Modules, groups and tables are the only metadata types whose rows can carry dependency
		/// columns.
		/// </summary>
		public static bool CanIncludeDependencies(ProjectMetadataType metadataType)
		{
			return metadataType.IsOneOf(
				ProjectMetadataType.Modules, 
				ProjectMetadataType.Groups,
				ProjectMetadataType.Tables);
		}

		/// <summary>
		/// Returns null for every type outside those three, so callers check CanIncludeDependencies
		/// first.
		/// </summary>
		public static DependencyType[] GetNotApplicableDependencyTypes(ProjectMetadataType metadataType)
		{
			if (metadataType == ProjectMetadataType.Modules)
			{
				return new[]
				{
					DependencyType.Tables,
					DependencyType.Groups
				};
			}
			else if (metadataType == ProjectMetadataType.Groups)
			{
				return new[]
				{
					DependencyType.Tables
				};
			}
			else if (metadataType == ProjectMetadataType.Tables)
			{
				return new[]
				{
					DependencyType.Groups
				};
			}
			return null;
		}
	}
}
