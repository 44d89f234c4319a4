using System.Collections.Generic;
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer.Requests
{
    /// <summary> Request for executing particular Server Task
    ///
    /// <para> For Server API reference see <a href="/dev_api/api/WebApi/TaskController/GetTask">GetTask</a></para>
    ///
    /// <para> For Server API reference see <a href="/dev_api/api/WebApi/TaskController/RunTask">RunTask</a></para>
    ///  </summary>
    public sealed class TaskRunRequest : TaskRequestBase
    {
        private bool _asyncRun;
        /// <summary>
        /// Starts as an empty list, not null; the setter can replace it with null.
        /// </summary>
        private List<ParameterBase> _parameters = new List<ParameterBase>();

        public TaskRunRequest()
        {
        }

        /// <summary>
        /// Parameters settings.
        /// Please define all parameters in the correct order at once (run-time parameters you can only update at once).
        /// Required
        /// </summary>
        public List<ParameterBase> TaskParameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        /// <summary>
        /// If true, the task will be executed asynchronously (in background), and response will be sent back right away
        /// </summary>
        public bool IsAsyncRun
        {
            // False by default, so the run is synchronous unless this is set.
            get { return _asyncRun; }
            set { _asyncRun = value; }
        }
    }
}
