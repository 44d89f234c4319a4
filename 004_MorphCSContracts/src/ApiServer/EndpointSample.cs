/*
 * Stores one recorded request to an endpoint, with its id, date, failure flag, method, body, input
 * records and assigned parameters. ApplyTo feeds the body and input records into an incoming HTTP
 * request action, and FormattedRequestDate renders the date for display.
 */
using Morph.CSContracts.Actions;
using Morph.FSContracts;
using Microsoft.FSharp.Core;

namespace Morph.CSContracts.ApiServer
{ 
    public class EndpointSample
    {
        DateTime? requestDateValue;
        bool isFailedValue;
        string requestIdValue = string.Empty;
        string bodyValue = string.Empty;
        string methodValue = string.Empty;
        RunSessionInputDataRecord[] inputDataValue = [];
        EndpointAssignedParameter[] assignedParametersValue = [];

        public EndpointSample() { }

        public string RequestId
        {
            get { return requestIdValue; }
            set { requestIdValue = value; }
        }

        public DateTime? RequestDate
        {
            get { return requestDateValue; }
            set { requestDateValue = value; }
        }

        public bool IsFailed
        {
            get { return isFailedValue; }
            set { isFailedValue = value; }
        }

        public string Body
        {
            get { return bodyValue; }
            set { bodyValue = value; }
        }

        public string Method
        {
            get { return methodValue; }
            set { methodValue = value; }
        }

        public RunSessionInputDataRecord[] InputData
        {
            get { return inputDataValue; }
            set { inputDataValue = value; }
        }

        public EndpointAssignedParameter[] AssignedParameters
        {
            get { return assignedParametersValue; }
            set { assignedParametersValue = value; }
        }

        /// <summary>
        /// Replaces the action's RequestContainer with a Some container built from the body and
        /// InputData. A null, empty or whitespace body becomes None. RequestId, Method and
        /// AssignedParameters are not passed on.
        /// </summary>
        public void ApplyTo(IncomingHttpRequestAction action)
        {
            action.RequestContainer = FSharpOption<IncomingRequestContainer>.Some(IncomingRequestContainer.FromArray(
                String.IsNullOrWhiteSpace(Body) ? FSharpOption<string>.None : FSharpOption<string>.Some(Body),
                InputData));
        }

        /// <summary>
        /// Joins the short date and short time in the current culture with a space, or returns
        /// empty when no date is set.
        /// </summary>
        public string FormattedRequestDate
        {
            get
            {
                if (!RequestDate.HasValue) { return string.Empty; }
                return RequestDate.Value.ToShortDateString() + " " + RequestDate.Value.ToShortTimeString();
            }
        }



    }
}
