/*
 * Builds an HTML documentation string for a project. It first evaluates the parameters of every
 * module, then runs the modules in sequence. The resulting output tables go, together with the
 * shared data connectors, to the HTML generator.
 */
using System;
using Microsoft.FSharp.Collections;

namespace Morph
{
    static class DocumentGenerator
    {
        public static string Generate(CSContracts.Project proj, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            foreach (var module in proj.Modules)
            {
                ///need to evaluate parameters otherwise referenced tables won't remember the typing data
                Morph.Engine.Parameters.Evaluate(new Morph.Engine.Model(module));
            }

            // Each tuple pairs a module with the tables it outputs.
            FSharpList<Tuple<CSContracts.Module, CSContracts.Table[]>> outputs = Morph.Engine.ModelServices.RunSequenceOfModules(proj);
            return CSContracts.Documentation.DocumentGenerator.GenerateHtml(proj, sharedDataConnectors, outputs);
        }
    }
}
