/*
 * Carries the enable or disable mode for the task named by the inherited TaskId, plus the action
 * to take when that task is already in the requested state.
 */
using Morph.CSContracts;



namespace Morph.DataDrivers.MorphServer.Requests
{
    public sealed class TaskEnableDisableRequest : TaskRequestBase
    {
        private MorphServerTaskEnableDisableMode _taskMode;

        public TaskEnableDisableRequest()
        {
        }

        public MorphServerTaskEnableDisableMode TaskMode
        {
            get { return _taskMode; }
            set { _taskMode = value; }
        }

        /// <summary>
        /// Unless set otherwise, the option for a task already in the requested state is
        /// ReturnBadRequest.
        /// </summary>
        private MorphServerTaskAlreadyEnabledDisabledOption _taskAlreadyInSameStateAction = MorphServerTaskAlreadyEnabledDisabledOption.ReturnBadRequest;

        public MorphServerTaskAlreadyEnabledDisabledOption TaskAlreadyInSameStateAction
        {
            get { return _taskAlreadyInSameStateAction; }
            set { _taskAlreadyInSameStateAction = value; }
        }
    }
}
