/*
 * Holds the active workflow items, which the dashboard service supplies ordered by start
 * timestamp.
 */
namespace Morph.Server.BusinessLogic.Model.Journal
{
    public class ActiveWorkflowsDashboard
    {
        public ActiveWorkflowItem[] ActiveWorkflowItems { get; }

        public ActiveWorkflowsDashboard(ActiveWorkflowItem[] activeWorkflowItems)
        {
            ActiveWorkflowItems = activeWorkflowItems;
        }
    }
}
