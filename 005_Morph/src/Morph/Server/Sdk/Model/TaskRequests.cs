using System;
using System.Collections.Generic;

namespace Morph.Server.Sdk.Model
{
    /// <summary>The body of a task start (POST space/{space}/computations/start/task): the task and its parameter values.</summary>
    public class StartTaskRequest
    {
        public StartTaskRequest(Guid taskId)
        {
            TaskId = taskId;
        }

        public Guid TaskId { get; }

        /// <summary>Null sends no parameters: the task runs with its own values.</summary>
        public IEnumerable<ParameterNameValue> TaskParameters { get; set; }
    }

    public class ParameterNameValue
    {
        public ParameterNameValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }

    /// <summary>The body of a task's enable or disable (POST space/{space}/tasks/{id}/changeMode).</summary>
    public class TaskChangeModeRequest
    {
        public bool? TaskEnabled { get; set; }
    }
}
