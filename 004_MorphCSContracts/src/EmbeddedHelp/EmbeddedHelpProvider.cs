/*
 * Locates offline help pages as HTML files in a help/actions folder beside the executing assembly.
 * It answers whether a topic's page exists and what its file Uri is. The folder is fixed once in
 * the constructor. Both queries build the path from that folder plus the topic name and the .html
 * suffix, do their work synchronously and return already completed tasks.
 */
using Morph.CSContracts.Logging;
using System.Threading;

namespace Morph.CSContracts.EmbeddedHelp;

public class EmbeddedHelpProvider
{
    private readonly System.String _helpActionsDirectory;

    public EmbeddedHelpProvider()
    {
        System.String assemblyPath =
            System.IO.Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().Location
            );

        // When GetDirectoryName yields null, the current working directory becomes the base for
        // the help folder instead.
        if (assemblyPath == null)
        {
            Loggers.App.Warning("Couldn't get the path to the executing assembly. Morph.CSContracts.Runner is probably moved from its " +
                "default location or patched somehow. Falling back to the current working directory...");
            assemblyPath = System.IO.Directory.GetCurrentDirectory();
        }

        this._helpActionsDirectory =
            System.IO.Path.Combine(
                assemblyPath,
                "help",
                "actions"
            );
    }

    public System.String HelpActionsDirectory => this._helpActionsDirectory;

    /// <summary>
    /// A topic of sort maps to sort.html under HelpActionsDirectory.
    /// </summary>
    public static System.String GetHelpTopicFileName(System.String helpTopic) => helpTopic + ".html";

    public System.Threading.Tasks.Task<System.Boolean> HasEmbeddedHelpPage(
        System.String helpTopic,
        CancellationToken token
    )
    {
        return System.Threading.Tasks.Task.FromResult(
                System.IO.File.Exists(
                    System.IO.Path.Combine(
                        this.HelpActionsDirectory,
                        EmbeddedHelpProvider.GetHelpTopicFileName(helpTopic)
                    )
                )
            );
    }

    public System.Threading.Tasks.Task<System.Uri> GetEmbeddedHelpPageUri(
        System.String helpTopic,
        System.Threading.CancellationToken token
    )
    {
        // The Uri is built without checking whether the file exists; HasEmbeddedHelpPage is the
        // existence check.
        return System.Threading.Tasks.Task.FromResult(
                new System.Uri(
                    System.IO.Path.Combine(
                        this.HelpActionsDirectory,
                        EmbeddedHelpProvider.GetHelpTopicFileName(helpTopic)
                    )
                )
            );
    }
}
