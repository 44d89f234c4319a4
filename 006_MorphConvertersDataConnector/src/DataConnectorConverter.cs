using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.Converters.DataConnector;

/// <summary>
/// Converts DataConnector project documents between versions.
/// </summary>
public static class DataConnectorConverter
{
    /// <summary>
    /// Migrates a DataConnector project document to the current version.
    /// </summary>
    /// <param name="doc">The project document to migrate.</param>
    /// <param name="version">The version of the incoming document.</param>
    /// <param name="currentVersion">The target version to migrate to.</param>
    /// <param name="messages">A list to receive conversion progress messages.</param>
    /// <returns>The migrated project document.</returns>
    public static XDocument Convert(
        XDocument doc,
        int version,
        int currentVersion,
        List<string> messages
    )
    {
        // Migrate project to the lastest version (max)
        if (version < currentVersion)
        {
            // Steps run one version at a time, starting just above the incoming version. For
            // example, version 2 to current 5 calls Convert3, Convert4 and then Convert5, each
            // taking the previous step's output. A target at or below the incoming version skips
            // the loop and hands back the document unchanged.
            for (int i = version + 1; i <= currentVersion; i++)
            {
                // Each step is looked up by name, so every version up to currentVersion needs a
                // public static ConvertN method taking (XDocument, List<string>). Renaming one, or
                // leaving out a version, breaks the lookup at runtime rather than at compile time.
                doc = (XDocument)
                    Morph.Converters.Project.ProjectConverter.InvokeStatic(
                        typeof(DataConnectorConverter),
                        $"Convert{i}",
                        doc,
                        messages
                    )!;
            }
        }

        return doc;
    }

    /// <summary>
    /// Converts a DataConnector project from version 1 to version 2.
    /// </summary>
    /// <param name="doc">The project document to convert.</param>
    /// <param name="messages">A list to receive conversion progress messages.</param>
    /// <returns>The converted project document.</returns>
    public static XDocument Convert2(XDocument doc, List<string> messages)
    {
        return LegacyDocumentConverter.Convert(doc, messages);
    }

    /// <summary>
    /// Performs a version 2 to 3 conversion (currently a no-op).
    /// </summary>
    /// <param name="doc">The project document.</param>
    /// <param name="messages">A list to receive conversion progress messages.</param>
    /// <returns>The unchanged project document.</returns>
    public static XDocument Convert3(XDocument doc, List<string> messages)
    {
        // This step is kept even though it changes nothing, because the loop calls Convert3 by
        // name whenever it passes version 3.
        return doc;
    }

    /// <summary>
    /// Converts a DataConnector project from version 3 to version 4.
    /// </summary>
    /// <param name="doc">The project document to convert.</param>
    /// <param name="messages">A list to receive conversion progress messages.</param>
    /// <returns>The converted project document.</returns>
    public static XDocument Convert4(XDocument doc, List<string> messages)
    {
        return DocumentMigrator.Migrate(doc, messages);
    }

    /// <summary>
    /// Performs a version 4 to 5 conversion (currently a no-op).
    /// </summary>
    /// <param name="doc">The project document.</param>
    /// <param name="messages">A list to receive conversion progress messages.</param>
    /// <returns>The unchanged project document.</returns>
    public static XDocument Convert5(XDocument doc, List<string> messages)
    {
        // This step is kept for the same reason, since the loop calls Convert5 by name.
        return doc;
    }
}
