using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.EmbeddedHelp;
using Morph.CSContracts.Util;

namespace Views;

/// <summary>
/// The embedded help page of an action: the page of its help topic (the action type's HelpTopicAttribute) among the
/// help pages shipped beside the program; null when the type names no topic or no page of that topic is shipped.
/// </summary>
internal static class ActionsHelpProvider
{
    public static async Task<Uri> GetEmbeddedHelpPageUri(Type actionType)
    {
        string topic = actionType == null ? null : ContractsUtil.GetHelpTopic(actionType);
        if (string.IsNullOrEmpty(topic))
        {
            return null;
        }

        var provider = new EmbeddedHelpProvider();
        if (!await provider.HasEmbeddedHelpPage(topic, CancellationToken.None))
        {
            return null;
        }

        return await provider.GetEmbeddedHelpPageUri(topic, CancellationToken.None);
    }
}
