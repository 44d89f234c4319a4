/*
 * Generates HTML documentation for another project file named by the action. It resolves the
 * project path, loads the project with the session's type map, evaluates each module's parameters,
 * runs the module sequence and hands the results to the generator. The action's own input fields
 * pass through unchanged.
 */
using System;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Documentation;
using Morph.Engine;
using Morph.FSContracts;

internal static class DocumentationActions
{
    internal static Field[] GenerateDocumentation(EvaluationContext context, GenerateDocumentationAction action)
    {
        Field[] fields = action.Properties.Item2;

        TypifiedPath projectFileName = action.ProjectFileName;
        if (!projectFileName.HasValue)
        {
            throw new Exception(StringLookup.LookupString(-1667702015));
        }
        string projectPath = projectFileName.GetAbsolutePathValue(context.Model.Project, context.Model.Parameters, action.FirstInput);

        var project = new Project();
        project.ReadFile(projectPath, true);
        // Set before the modules below are evaluated and run, since both steps work on this
        // project object.
        project.DataTypesMap = context.RunSessionConfig.TypeMap;

        foreach (Module module in project.Modules)
        {
            Parameters.Evaluate(new Model(module));
        }

        FSharpList<Tuple<Module, Morph.CSContracts.Table[]>> sequence = ModelServices.RunSequenceOfModules(project);

        // With the default-name option set, null goes to the generator in place of an output path;
        // otherwise an unset output path is an error.
        if (action.UseDefaultOutputFileName)
        {
            DocumentGenerator.GenerateHtml(project, context.RunSessionConfig.SharedConnectorSet, sequence, null);
        }
        else
        {
            TypifiedPath outputFileName = action.OutputFileName;
            if (!outputFileName.HasValue)
            {
                throw new Exception(StringLookup.LookupString(-1667701975));
            }
            string outputPath = outputFileName.GetAbsolutePathValue(context.Model.Project, context.Model.Parameters, action.FirstInput);
            DocumentGenerator.GenerateHtml(project, context.RunSessionConfig.SharedConnectorSet, sequence, outputPath);
        }

        return fields;
    }
}
