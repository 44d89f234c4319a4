/*
 * Turns a runtime event into its display control by wrapping it, with the display target, project
 * and tag name, in a new ProjectWarning.
 */
using Morph.CSContracts;
using Morph.CSContracts.Errors;

namespace Views;

internal sealed class WarningReporter : RuntimeEventPanel
{
    /// <summary>
    /// The as cast gives null for any event that is not a Warning, and ProjectWarning receives that
    /// null as is.
    /// </summary>
    protected override RuntimeEventPanelBase CreateControlFor(RuntimeEvent aRuntimeEvent,
                                                              ErrorDisplayTarget aWarningCatalogObject,
                                                              Project aProject,
                                                              string aTagName) =>
        new ProjectWarning(aRuntimeEvent as Warning, aWarningCatalogObject, aProject, aTagName);
}
