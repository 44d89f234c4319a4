/*
 * Builds and supports the settings for a project-metadata action. Create turns a
 * ProjectMetadataAction into a ProjectMetadataConfig: it picks a ProjectMetadataMode from the
 * metadata type, reads dependency flags for the Modules, Tasks and Workflows cases, resolves the
 * input file list and decides whether file paths are included. Next to it are ordering, equality
 * and hashing helpers for the dependency config records and the DependencyInfo union. There are
 * also helpers that pad ProtoColumn objects up to a target length, and a mapper that turns a
 * connector lookup result into an optional error message.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.ModelDependencies;
using Morph.FSContracts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Engine
{
	internal static partial class ProjectMetadata
	{
		/// <summary>
		/// Orders two configs by their four boolean fields, eci, ecj, eck and ecl, in that order,
		/// with false sorting before true. The first field that differs decides the result. For
		/// example, left.eci = false and right.eci = true returns -1 without looking at the other
		/// fields. When all four fields match, the result is 0.
		/// </summary>
		internal static int CompareTo(ProjectMetadata.ModuleDependenciesConfig left, ProjectMetadata.ModuleDependenciesConfig right, Unit unit)
		{
			int num;
			// Each bool is mapped to 0 or 1 so the relational operators can compare them.
			if ((left.eci ? 1 : 0) < (right.eci ? 1 : 0))
			{
				num = -1;
			}
			else
			{
				num = ((left.eci ? 1 : 0) > (right.eci ? 1 : 0)) ? 1 : 0;
			}
			if (num < 0)
			{
				return num;
			}
			if (num > 0)
			{
				return num;
			}
			int num2;
			if ((left.ecj ? 1 : 0) < (right.ecj ? 1 : 0))
			{
				num2 = -1;
			}
			else
			{
				num2 = ((left.ecj ? 1 : 0) > (right.ecj ? 1 : 0)) ? 1 : 0;
			}
			if (num2 < 0)
			{
				return num2;
			}
			if (num2 > 0)
			{
				return num2;
			}
			int num3;
			if ((left.eck ? 1 : 0) < (right.eck ? 1 : 0))
			{
				num3 = -1;
			}
			else
			{
				num3 = ((left.eck ? 1 : 0) > (right.eck ? 1 : 0)) ? 1 : 0;
			}
			if (num3 < 0)
			{
				return num3;
			}
			if (num3 > 0)
			{
				return num3;
			}
			// Because this is the last field, its comparison result is returned directly rather
			// than tested.
			if ((left.ecl ? 1 : 0) < (right.ecl ? 1 : 0))
			{
				return -1;
			}
			return ((left.ecl ? 1 : 0) > (right.ecl ? 1 : 0)) ? 1 : 0;
		}

		/// <summary>
		/// Gives the same field-by-field ordering as CompareTo for ModuleDependenciesConfig: eci,
		/// ecj, eck, ecl, with false before true.
		/// </summary>
		internal static int CompareWithComparer(ProjectMetadata.ModuleDependenciesConfig left, ProjectMetadata.ModuleDependenciesConfig right, Unit unit)
		{
			int num;
			if ((left.eci ? 1 : 0) < (right.eci ? 1 : 0))
			{
				num = -1;
			}
			else
			{
				num = ((left.eci ? 1 : 0) > (right.eci ? 1 : 0)) ? 1 : 0;
			}
			if (num < 0)
			{
				return num;
			}
			if (num > 0)
			{
				return num;
			}
			int num2;
			if ((left.ecj ? 1 : 0) < (right.ecj ? 1 : 0))
			{
				num2 = -1;
			}
			else
			{
				num2 = ((left.ecj ? 1 : 0) > (right.ecj ? 1 : 0)) ? 1 : 0;
			}
			if (num2 < 0)
			{
				return num2;
			}
			if (num2 > 0)
			{
				return num2;
			}
			int num3;
			if ((left.eck ? 1 : 0) < (right.eck ? 1 : 0))
			{
				num3 = -1;
			}
			else
			{
				num3 = ((left.eck ? 1 : 0) > (right.eck ? 1 : 0)) ? 1 : 0;
			}
			if (num3 < 0)
			{
				return num3;
			}
			if (num3 > 0)
			{
				return num3;
			}
			if ((left.ecl ? 1 : 0) < (right.ecl ? 1 : 0))
			{
				return -1;
			}
			return ((left.ecl ? 1 : 0) > (right.ecl ? 1 : 0)) ? 1 : 0;
		}

		/// <summary>
		/// Orders TableDependenciesConfig values by eew, then eex, eey and eez. False sorts before
		/// true, and the first field that differs decides the result.
		/// </summary>
		internal static int CompareTo(ProjectMetadata.TableDependenciesConfig left, ProjectMetadata.TableDependenciesConfig right, Unit unit)
		{
			int num;
			if ((left.eew ? 1 : 0) < (right.eew ? 1 : 0))
			{
				num = -1;
			}
			else
			{
				num = ((left.eew ? 1 : 0) > (right.eew ? 1 : 0)) ? 1 : 0;
			}
			if (num < 0)
			{
				return num;
			}
			if (num > 0)
			{
				return num;
			}
			int num2;
			if ((left.eex ? 1 : 0) < (right.eex ? 1 : 0))
			{
				num2 = -1;
			}
			else
			{
				num2 = ((left.eex ? 1 : 0) > (right.eex ? 1 : 0)) ? 1 : 0;
			}
			if (num2 < 0)
			{
				return num2;
			}
			if (num2 > 0)
			{
				return num2;
			}
			int num3;
			if ((left.eey ? 1 : 0) < (right.eey ? 1 : 0))
			{
				num3 = -1;
			}
			else
			{
				num3 = ((left.eey ? 1 : 0) > (right.eey ? 1 : 0)) ? 1 : 0;
			}
			if (num3 < 0)
			{
				return num3;
			}
			if (num3 > 0)
			{
				return num3;
			}
			if ((left.eez ? 1 : 0) < (right.eez ? 1 : 0))
			{
				return -1;
			}
			return ((left.eez ? 1 : 0) > (right.eez ? 1 : 0)) ? 1 : 0;
		}

		/// <summary>
		/// Same ordering as CompareTo for TableDependenciesConfig: eew, eex, eey, eez, compared as
		/// 0/1.
		/// </summary>
		internal static int CompareWithComparer(ProjectMetadata.TableDependenciesConfig left, ProjectMetadata.TableDependenciesConfig right, Unit unit)
		{
			int num;
			if ((left.eew ? 1 : 0) < (right.eew ? 1 : 0))
			{
				num = -1;
			}
			else
			{
				num = ((left.eew ? 1 : 0) > (right.eew ? 1 : 0)) ? 1 : 0;
			}
			if (num < 0)
			{
				return num;
			}
			if (num > 0)
			{
				return num;
			}
			int num2;
			if ((left.eex ? 1 : 0) < (right.eex ? 1 : 0))
			{
				num2 = -1;
			}
			else
			{
				num2 = ((left.eex ? 1 : 0) > (right.eex ? 1 : 0)) ? 1 : 0;
			}
			if (num2 < 0)
			{
				return num2;
			}
			if (num2 > 0)
			{
				return num2;
			}
			int num3;
			if ((left.eey ? 1 : 0) < (right.eey ? 1 : 0))
			{
				num3 = -1;
			}
			else
			{
				num3 = ((left.eey ? 1 : 0) > (right.eey ? 1 : 0)) ? 1 : 0;
			}
			if (num3 < 0)
			{
				return num3;
			}
			if (num3 > 0)
			{
				return num3;
			}
			if ((left.eez ? 1 : 0) < (right.eez ? 1 : 0))
			{
				return -1;
			}
			return ((left.eez ? 1 : 0) > (right.eez ? 1 : 0)) ? 1 : 0;
		}

		/// <summary>
		/// Orders GroupDependenciesConfig values by ean, then eao, eap and eaq. False sorts before
		/// true, and 0 means all four fields are equal.
		/// </summary>
		internal static int CompareTo(ProjectMetadata.GroupDependenciesConfig left, ProjectMetadata.GroupDependenciesConfig right, Unit unit)
		{
			int num;
			if ((left.ean ? 1 : 0) < (right.ean ? 1 : 0))
			{
				num = -1;
			}
			else
			{
				num = ((left.ean ? 1 : 0) > (right.ean ? 1 : 0)) ? 1 : 0;
			}
			if (num < 0)
			{
				return num;
			}
			if (num > 0)
			{
				return num;
			}
			int num2;
			if ((left.eao ? 1 : 0) < (right.eao ? 1 : 0))
			{
				num2 = -1;
			}
			else
			{
				num2 = ((left.eao ? 1 : 0) > (right.eao ? 1 : 0)) ? 1 : 0;
			}
			if (num2 < 0)
			{
				return num2;
			}
			if (num2 > 0)
			{
				return num2;
			}
			int num3;
			if ((left.eap ? 1 : 0) < (right.eap ? 1 : 0))
			{
				num3 = -1;
			}
			else
			{
				num3 = ((left.eap ? 1 : 0) > (right.eap ? 1 : 0)) ? 1 : 0;
			}
			if (num3 < 0)
			{
				return num3;
			}
			if (num3 > 0)
			{
				return num3;
			}
			if ((left.eaq ? 1 : 0) < (right.eaq ? 1 : 0))
			{
				return -1;
			}
			return ((left.eaq ? 1 : 0) > (right.eaq ? 1 : 0)) ? 1 : 0;
		}

		/// <summary>
		/// Same ordering as CompareTo for GroupDependenciesConfig, over ean, eao, eap and eaq.
		/// </summary>
		internal static int CompareWithComparer(ProjectMetadata.GroupDependenciesConfig left, ProjectMetadata.GroupDependenciesConfig right, Unit unit)
		{
			int num;
			if ((left.ean ? 1 : 0) < (right.ean ? 1 : 0))
			{
				num = -1;
			}
			else
			{
				num = ((left.ean ? 1 : 0) > (right.ean ? 1 : 0)) ? 1 : 0;
			}
			if (num < 0)
			{
				return num;
			}
			if (num > 0)
			{
				return num;
			}
			int num2;
			if ((left.eao ? 1 : 0) < (right.eao ? 1 : 0))
			{
				num2 = -1;
			}
			else
			{
				num2 = ((left.eao ? 1 : 0) > (right.eao ? 1 : 0)) ? 1 : 0;
			}
			if (num2 < 0)
			{
				return num2;
			}
			if (num2 > 0)
			{
				return num2;
			}
			int num3;
			if ((left.eap ? 1 : 0) < (right.eap ? 1 : 0))
			{
				num3 = -1;
			}
			else
			{
				num3 = ((left.eap ? 1 : 0) > (right.eap ? 1 : 0)) ? 1 : 0;
			}
			if (num3 < 0)
			{
				return num3;
			}
			if (num3 > 0)
			{
				return num3;
			}
			if ((left.eaq ? 1 : 0) < (right.eaq ? 1 : 0))
			{
				return -1;
			}
			return ((left.eaq ? 1 : 0) > (right.eaq ? 1 : 0)) ? 1 : 0;
		}

		/// <summary>
		/// Takes the evaluation context and the action, and returns the config for the run: the
		/// file list, the mode, the file-path flag and the shared connector set from the run
		/// session.
		/// </summary>
		internal static ProjectMetadata.ProjectMetadataConfig Create(EvaluationContext eval, ProjectMetadataAction action)
		{
			bool flag;
			bool flag2;
			bool flag3;
			bool flag4;
			ProjectMetadata.ProjectMetadataMode mode;
			// Columns, Tables, Groups and Projects map to fixed modes. Modules, Tasks and
			// Workflows carry a dependency config built from the action's DependencyTypes.
			switch (action.MetadataType)
			{
				case ProjectMetadataType.Columns:
					mode = ProjectMetadata.ProjectMetadataMode.frt;
					break;

				case ProjectMetadataType.Tables:
					mode = ProjectMetadata.ProjectMetadataMode.frk;
					break;

				case ProjectMetadataType.Groups:
					mode = ProjectMetadata.ProjectMetadataMode.frm;
					break;

				// Each flag is true only if its DependencyType appears in action.DependencyTypes,
				// so an empty list gives an all-false config.
				case ProjectMetadataType.Modules:
					flag = action.DependencyTypes.Contains<DependencyType>(DependencyType.Call);
					flag2 = action.DependencyTypes.Contains<DependencyType>(DependencyType.Tables);
					flag3 = action.DependencyTypes.Contains<DependencyType>(DependencyType.Groups);
					// The arguments are passed in the order Call, Connectors, Groups, Tables,
					// which is not the order the flags were read in.
					mode = ProjectMetadata.ProjectMetadataMode.eef(new ProjectMetadata.ModuleDependenciesConfig(flag, action.DependencyTypes.Contains<DependencyType>(DependencyType.Connectors), flag3, flag2));
					break;

				// Tasks build a GroupDependenciesConfig with Path first, followed by Call,
				// Connectors, Groups and Tables.
				case ProjectMetadataType.Tasks:
					flag = action.DependencyTypes.Contains<DependencyType>(DependencyType.Call);
					flag2 = action.DependencyTypes.Contains<DependencyType>(DependencyType.Tables);
					flag3 = action.DependencyTypes.Contains<DependencyType>(DependencyType.Groups);
					flag4 = action.DependencyTypes.Contains<DependencyType>(DependencyType.Connectors);
					mode = ProjectMetadata.ProjectMetadataMode.eef(new ProjectMetadata.GroupDependenciesConfig(action.DependencyTypes.Contains<DependencyType>(DependencyType.Path), flag, flag4, flag3, flag2));
					break;

				// Workflows build a TableDependenciesConfig with Model first, followed by Call,
				// Connectors, Groups and Tables.
				case ProjectMetadataType.Workflows:
					flag = action.DependencyTypes.Contains<DependencyType>(DependencyType.Call);
					flag2 = action.DependencyTypes.Contains<DependencyType>(DependencyType.Tables);
					flag3 = action.DependencyTypes.Contains<DependencyType>(DependencyType.Groups);
					flag4 = action.DependencyTypes.Contains<DependencyType>(DependencyType.Connectors);
					mode = ProjectMetadata.ProjectMetadataMode.eef(new ProjectMetadata.TableDependenciesConfig(action.DependencyTypes.Contains<DependencyType>(DependencyType.Model), flag, flag4, flag3, flag2));
					break;

				case ProjectMetadataType.Projects:
					mode = ProjectMetadata.ProjectMetadataMode.frr;
					break;

				// Any MetadataType not listed above goes through Helper.systemfail instead of
				// producing a mode.
				default:
					mode = Helper.systemfail<ProjectMetadata.ProjectMetadataMode>(fp.cja(-1604470502));
					break;
			}
			ProjectMetadata.ProjectMetadataMode mode2 = mode;
			// The file list comes from the input definition, resolved against the model's project
			// and parameters. FirstInput is cast to MetaDataset, so any other input type throws
			// InvalidCastException at this point.
			string[] item = action.InputFileDefinition.GetFiles(eval.Model.Project, eval.Model.Parameters, (MetaDataset)action.FirstInput).ToArray<string>();
			ProjectMetadata.ProjectMetadataMode mode3 = mode2;
			bool includeFilePaths;
			// In Input mode, file paths are never included, whatever the definition's
			// IncludeFilePaths says. Every other mode uses that setting.
			switch (action.InputFileDefinition.Mode)
			{
				case InputFileDefinitionMode.Input:
					includeFilePaths = false;
					break;

				default:
					includeFilePaths = action.InputFileDefinition.IncludeFilePaths;
					break;
			}
			return new ProjectMetadata.ProjectMetadataConfig(item, mode3, includeFilePaths, eval.RunSessionConfig.SharedConnectorSet);
		}

		/// <summary>
		/// Maps a connector lookup result to an error message. Tag 0 gives no error. Every other
		/// case formats a message around the parameter name or explicit name stored in that case.
		/// </summary>
		internal static FSharpOption<string> GetFSharpOptionError(ModelDependencies.FindConnectorResult result)
		{
			switch (result.Tag)
			{
				// Null is how F# represents None for an FSharpOption, so callers see "no error".
				case 0:
					return null;

				case 1:
					return FSharpOption<string>.Some(PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>(fp.cja(-1604470055))).Invoke(((ModelDependencies.FindConnectorResult.NameParameterIsNotDefined)result)._paramName));

				case 2:
					return FSharpOption<string>.Some(PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>(fp.cja(-1604470111))).Invoke(((ModelDependencies.FindConnectorResult.NameParameterIsNotEvaluated)result)._paramName));

				// An explicit connector name that was not found. Shared and non-shared lookups use
				// different message formats.
				case 3:
				{
					ModelDependencies.FindConnectorResult.NotFoundExplicit notFoundExplicit = (ModelDependencies.FindConnectorResult.NotFoundExplicit)result;
					string explicitName = notFoundExplicit._explicitName;
					string message;
					if (notFoundExplicit._isShared)
					{
						message = PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>(fp.cja(-1604470157))).Invoke(explicitName);
					}
					else
					{
						message = PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>(fp.cja(-1604470224))).Invoke(explicitName);
					}
					return FSharpOption<string>.Some(message);
				}

				// Any tag above 3 is treated as NotFoundByParam. Again, shared and non-shared
				// lookups get different messages.
				default:
				{
					ModelDependencies.FindConnectorResult.NotFoundByParam notFoundByParam = (ModelDependencies.FindConnectorResult.NotFoundByParam)result;
					string paramName = notFoundByParam._paramName;
					string message;
					if (notFoundByParam._isShared)
					{
						message = PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>(fp.cja(-1604470329))).Invoke(paramName);
					}
					else
					{
						message = PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>(fp.cja(-1604470391))).Invoke(paramName);
					}
					return FSharpOption<string>.Some(message);
				}
			}
		}

		/// <summary>
		/// Brings a column up to resultLength by calling Offset with the shortfall. For example,
		/// resultLength 10 and column.Length 7 gives Offset(3). An equal length does nothing, and a
		/// column longer than resultLength fails with a message that includes resultLength.
		/// </summary>
		internal static void WriteOrUpdateMissingColumn(int resultLength, ProtoColumn column)
		{
			int num = resultLength - column.Length;
			if ((num > 0) ? true : false)
			{
				column.Offset(num);
				return;
			}
			// A column longer than the target is treated as an error, not truncated.
			if ((num < 0) ? true : false)
			{
				PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, Unit>, Unit>(new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>(fp.cja(-1604469889))).Invoke(resultLength);
			}
		}

		/// <summary>
		/// Applies WriteOrUpdateMissingColumn to each column in array order, using the same target
		/// length for all of them.
		/// </summary>
		internal static void WriteOrUpdateMissingColumns(int resultLength, ProtoColumn[] columns)
		{
			// A null array throws ArgumentNullException. An empty array is simply a no-op.
			if (!(columns != null))
			{
				throw new ArgumentNullException(fp.cja(-1604468466));
			}
			for (int i = 0; i < columns.Length; i++)
			{
				ProjectMetadata.WriteOrUpdateMissingColumn(resultLength, columns[i]);
			}
		}

		/// <summary>
		/// Like WriteOrUpdateMissingColumn, but fills the shortfall by repeating the column's last
		/// value. With resultLength 5 and Length 2, it calls RepeatLastValue(3). A longer column
		/// fails in the same way.
		/// </summary>
		internal static void UpdateMissingColumn(int resultLength, ProtoColumn column)
		{
			int num = resultLength - column.Length;
			if ((num > 0) ? true : false)
			{
				column.RepeatLastValue(num);
				return;
			}
			if ((num < 0) ? true : false)
			{
				PrintfModule.PrintFormatToStringThenFail<FSharpFunc<int, Unit>, Unit>(new PrintfFormat<FSharpFunc<int, Unit>, Unit, string, Unit, int>(fp.cja(-1604470000))).Invoke(resultLength);
			}
		}

		/// <summary>
		/// Pads every column to resultLength through UpdateMissingColumn. A null array throws; an
		/// empty one does nothing.
		/// </summary>
		internal static void UpdateMissingColumns(int resultLength, ProtoColumn[] columns)
		{
			if (!(columns != null))
			{
				throw new ArgumentNullException(fp.cja(-1604468466));
			}
			for (int i = 0; i < columns.Length; i++)
			{
				ProjectMetadata.UpdateMissingColumn(resultLength, columns[i]);
			}
		}

		/// <summary>
		/// Hashes a DependencyInfo by seeding with the case tag and then mixing in each field of
		/// that case. Every mixing step computes -1640531527 + (field hash + (num &lt;&lt; 6) +
		/// (num &gt;&gt; 2)), so equal cases with equal fields always give equal hashes.
		/// </summary>
		internal static int GetHashCodeWithComparer(IEqualityComparer comparer, ProjectMetadata.DependencyInfo info, Unit unit)
		{
			int num = 0;
			switch (info.foe)
			{
				case 1:
				{
					ProjectMetadata.DependencyInfo.ConnectorInfo connectorInfo = (ProjectMetadata.DependencyInfo.ConnectorInfo)info;
					num = 1;
					// For a ConnectorInfo, the seed is 1, so the shift term is (1 << 6) + (1 >> 2)
					// = 64 + 0 = 64, which is added to the item's hash.
					num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ConnectorDependency>(comparer, connectorInfo.item) + ((num << 6) + (num >> 2)));
					return num;
				}

				case 2:
				{
					ProjectMetadata.DependencyInfo.PathInfo pathInfo = (ProjectMetadata.DependencyInfo.PathInfo)info;
					num = 2;
					num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<PathDependency>(comparer, pathInfo.item) + ((num << 6) + (num >> 2)));
					return num;
				}

				case 3:
				{
					ProjectMetadata.DependencyInfo.TableInfo tableInfo = (ProjectMetadata.DependencyInfo.TableInfo)info;
					num = 3;
					// TableInfo mixes in _isDependent (0 or 1) first and _dep second. With seed 3
					// the first shift term is 192, which matches the field order used in
					// EqualsWithComparer.
					num = -1640531527 + ((tableInfo._isDependent ? 1 : 0) + ((num << 6) + (num >> 2)));
					num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<TableDependency>(comparer, tableInfo._dep) + ((num << 6) + (num >> 2)));
					return num;
				}

				case 4:
				{
					ProjectMetadata.DependencyInfo.GroupInfo groupInfo = (ProjectMetadata.DependencyInfo.GroupInfo)info;
					num = 4;
					num = -1640531527 + ((groupInfo._isDependent ? 1 : 0) + ((num << 6) + (num >> 2)));
					num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<GroupDependency>(comparer, groupInfo._dep) + ((num << 6) + (num >> 2)));
					return num;
				}

				case 5:
				{
					ProjectMetadata.DependencyInfo.ProgramInfo programInfo = (ProjectMetadata.DependencyInfo.ProgramInfo)info;
					num = 5;
					num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ProgramDependency>(comparer, programInfo.item) + ((num << 6) + (num >> 2)));
					return num;
				}

				default:
				{
					// Tag 0, and any other tag not listed above, is treated as CallInfo and hashed
					// with seed 0.
					ProjectMetadata.DependencyInfo.CallInfo callInfo = (ProjectMetadata.DependencyInfo.CallInfo)info;
					num = 0;
					num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<CallDependency>(comparer, callInfo.item) + ((num << 6) + (num >> 2)));
					return num;
				}
			}
		}

		/// <summary>
		/// Tests two DependencyInfo values for equality case by case. The case is read from
		/// left.foe only, and right is cast to the same case, so right must carry the same tag or
		/// the cast throws.
		/// </summary>
		internal static bool EqualsWithComparer(ProjectMetadata.DependencyInfo left, ProjectMetadata.DependencyInfo right, IEqualityComparer comparer, Unit unit)
		{
			switch (left.foe)
			{
				case 1:
					return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ConnectorDependency>(comparer, ((ProjectMetadata.DependencyInfo.ConnectorInfo)left).item, ((ProjectMetadata.DependencyInfo.ConnectorInfo)right).item);

				case 2:
					return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<PathDependency>(comparer, ((ProjectMetadata.DependencyInfo.PathInfo)left).item, ((ProjectMetadata.DependencyInfo.PathInfo)right).item);

				case 3:
				{
					ProjectMetadata.DependencyInfo.TableInfo leftTable = (ProjectMetadata.DependencyInfo.TableInfo)left;
					ProjectMetadata.DependencyInfo.TableInfo rightTable = (ProjectMetadata.DependencyInfo.TableInfo)right;
					// The dependency is compared first. _isDependent is checked only when the
					// dependencies are equal, so both must match for the result to be true.
					if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<TableDependency>(comparer, leftTable._dep, rightTable._dep))
					{
						return leftTable._isDependent == rightTable._isDependent;
					}
					return false;
				}

				case 4:
				{
					ProjectMetadata.DependencyInfo.GroupInfo leftGroup = (ProjectMetadata.DependencyInfo.GroupInfo)left;
					ProjectMetadata.DependencyInfo.GroupInfo rightGroup = (ProjectMetadata.DependencyInfo.GroupInfo)right;
					if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<GroupDependency>(comparer, leftGroup._dep, rightGroup._dep))
					{
						return leftGroup._isDependent == rightGroup._isDependent;
					}
					return false;
				}

				case 5:
					return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ProgramDependency>(comparer, ((ProjectMetadata.DependencyInfo.ProgramInfo)left).item, ((ProjectMetadata.DependencyInfo.ProgramInfo)right).item);

				default:
					return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<CallDependency>(comparer, ((ProjectMetadata.DependencyInfo.CallInfo)left).item, ((ProjectMetadata.DependencyInfo.CallInfo)right).item);
			}
		}
	}
}
