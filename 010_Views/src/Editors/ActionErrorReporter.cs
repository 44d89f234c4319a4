/*
 * Collects the errors of an action and hands them to the base facilitator, which builds a
 * notification for each item through CreateErrorNotification. When a notification reports it is
 * done, its error and project are re-raised as ErrorReported.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using System;

namespace Editors
{
    internal sealed class ActionErrorReporter : TaskBasedAsyncFacilitator
    {
        public event ObjectEventHandler<Tuple<Error, Project>> ErrorReported;

        public void ReportActionErrors(ActionBase action)
        {
            var errors = action.GetErrors();
            Facilitate(errors);
        }

        protected override ErrorNotificationBase CreateErrorNotification(RuntimeEvent itm, ErrorPresentation presentation, Project p, string why)
        {
            // The item is cast with as, so an item that is not an Error reaches the notification
            // as a null error.
            var x = new ErrorNotification(itm as Error, presentation, p, why);
            x.AddDoneHandler(Notification_Done);
            return x;
        }

        protected void OnErrorReported(ObjectEventArgs<Tuple<Error, Project>> e)
        {
            ErrorReported?.Invoke(this, e);
        }

        private void Notification_Done(object sender, ObjectEventArgs<Tuple<Error, Project>> e)
        {
            OnErrorReported(e);
        }
    }
}
