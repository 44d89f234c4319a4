using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders;

/// <summary>
/// Reads a project file and describes it as the server shows it: the parameters of a module (the start
/// module unless one is named), split into those a run can be given and the calculated ones, and the
/// project's modules.
/// </summary>
public class MorphProjectAgentProvider : IMorphProjectAgentProvider
{
    public Task<MorphProjectDetails> GetProjectDetailsAsync(string projectPath, string startupModule, ParameterFilter parameterFilter) =>
        Task.Run(() =>
        {
            var project = ReadProject(projectPath);
            var module = string.IsNullOrEmpty(startupModule)
                ? project.StartModule
                : project.Modules.FirstOrDefault(m => m.Name == startupModule)
                  ?? throw new ArgumentException($"The project has no module '{startupModule}'.", nameof(startupModule));
            var parameters = module.Parameters
                .Where(p => parameterFilter is not ParameterFilter.Specific specific || specific.Item.Contains(p.Name))
                .ToArray();
            var assignable = parameters.Where(p => !p.IsCalculated).Select(ToMorphParameter).ToArray();
            var calculated = parameters.Where(p => p.IsCalculated).Select(ToMorphParameter).ToArray();
            ProjectResultTableEvaluationResult resultTable = module.ResultTable != null
                ? new ProjectResultTableEvaluationResultSuccess(module.ResultTableName)
                : new ProjectResultTableEvaluationResultSkipped();
            return new MorphProjectDetails(assignable, calculated, assignable.OfType<MorphParameterUploads>().Any(),
                project.Note, projectPath, resultTable, project.VerificationResult);
        });

    public Task<MorphProjectModuleInfoCollection> GetModulesAsync(string projectPath) =>
        Task.Run(() =>
        {
            var project = ReadProject(projectPath);
            return new MorphProjectModuleInfoCollection(project.VerificationResult, project.Note,
                project.Modules.Select(m => new MorphProjectModuleInfo(m.Name, m == project.StartModule,
                    m.Parameters.Select(ToMorphParameter).ToArray())).ToArray());
        });

    private static Project ReadProject(string projectPath)
    {
        var project = new Project();
        project.ReadFile(projectPath, true);
        return project;
    }

    /// <summary>The project parameter as the server shows it; a kind the server has no form of is Unsupported.</summary>
    internal static MorphParameter ToMorphParameter(ParameterBase p)
    {
        string value = p.Value;
        switch (p)
        {
            case CalculatedParameter:
                return new MorphParameterCalculated(p.Name, p.Header, p.Note, value);
            case TextParameter text:
                return new MorphParameterText(p.Name, p.Header, p.Note, value, text.MultiLine);
            case CheckBoxParameter checkBox:
                return new MorphParameterCheckbox(p.Name, p.Header, p.Note, checkBox.SafeGetBooleanValue() == true);
            case DateParameter:
                return new MorphParameterDate(p.Name, p.Header, p.Note, value);
            case FilePathParameter:
                return new MorphParameterFilePath(p.Name, p.Header, p.Note, value);
            case FolderPathParameter:
                return new MorphParameterFolderPath(p.Name, p.Header, p.Note, value);
            case FixedListParameter list:
                return new MorphParameterFixedList(p.Name, p.Header, p.Note, value, ToValueList(list.Values));
            case MultipleChoiceParameter choice:
                return new MorphParameterMultipleChoice(p.Name, p.Header, p.Note, value, choice.Separator.ToString(),
                    ToValueList(choice.Values));
            case FileUploadsParameter uploads:
                return new MorphParameterUploads(p.Name, p.Header, p.Note, value, uploads.AllowedExtensions,
                    uploads.RestrictFileTypes, uploads.MaxFileCount, uploads.MinFileCount, uploads.MaxFileSizeKB);
            case ColumnSelectorParameter selector:
                return new MorphParameterColumnSelector(p.Name, p.Header, p.Note, value, selector.Mode,
                    selector.Separator.ToString());
            default:
                return new MorphParameterUnsupported(p.Name, p.Header, p.Note, value, p.Save(p.GetType().Name));
        }
    }

    private static MorphParameterValueListItem[] ToValueList(ParameterValueList values) =>
        values.Select(v => new MorphParameterValueListItem(v.Value, v.Label)).ToArray();
}
