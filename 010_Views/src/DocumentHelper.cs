/*
 * Produces an HTML document for a project. Parameters are evaluated in every module before the
 * module sequence runs, and the run's result is then passed to the generator together with the
 * connectors.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts;
using Morph.CSContracts.Documentation;

#region DocumentHelper Class
internal static class DocumentHelper
{
 static public string GenerateHtmlDocument(Project p, DataConnectorCollection dcc)
 {
  foreach(Module m in p.Modules)
  {
   Morph.Engine.Parameters.EvaluateInModule(m);
  }
  var x = Morph.Engine.ModelServices.RunSequenceOfModules(p);
  return(DocumentGenerator.GenerateHtml(p, dcc, x, null));
 }
}
#endregion DocumentHelper Class
