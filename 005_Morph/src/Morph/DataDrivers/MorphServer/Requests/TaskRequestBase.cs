using System;

namespace Morph.DataDrivers.MorphServer.Requests
{
    /// <summary> Base class for all Task Requests
    ///
    /// For Server API reference see <a href="/dev_api/api/WebApi/TaskController/GetTask">GetTask</a>
    ///
    /// For Server API reference see <a href="/dev_api/api/WebApi/TaskController/EnableTask">EnableTask</a>
    ///
    /// For Server API reference see <a href="/dev_api/api/WebApi/TaskController/DisableTask">DisableTask</a>
    ///  </summary>
    public abstract class TaskRequestBase
    {
        /// <summary>
        /// Guid.Empty until set; nothing here checks that a real id was given before a request is
        /// sent.
        /// </summary>
        private Guid _taskId = Guid.Empty;

        protected TaskRequestBase()
        {
        }

        public Guid TaskId
        {
            get { return _taskId; }
            set { _taskId = value; }
        }
    }
}
