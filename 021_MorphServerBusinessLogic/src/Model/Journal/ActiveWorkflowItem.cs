/*
 * Wraps one running computation as a row of the active workflows dashboard.
 */
namespace Morph.Server.BusinessLogic.Model.Journal
{
    public class ActiveWorkflowItem
    {
        public Computation Computation { get; }

        public ActiveWorkflowItem(Computation computation)
        {
            Computation = computation;
        }
    }
}
