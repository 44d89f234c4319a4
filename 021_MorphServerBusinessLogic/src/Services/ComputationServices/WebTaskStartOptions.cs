/*
 * Holds the start options for a web task: task id, project path, upload context, assigned
 * parameters and a status-text callback. All values are set once in the constructor. The project
 * path and the callback are required.
 */
using System;
using Morph.Engine.RunSession;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    public class WebTaskStartOptions
    {
        public WebTaskId WebTaskId { get; }
        
        public string ProjectFullPath { get; }
        
        public UploadContextId UploadContextId { get; }
        
        /// <summary>
        /// Computation level .NET delegate to pass on status text change events.
        /// </summary>
        public Action<string> OnStatusTextChanged { get; }

        public AssignedParameter[] AssignedParameters { get;}
        
        public WebTaskStartOptions(WebTaskId webTaskId, string projectFullPath, AssignedParameter[] assignedParameters, UploadContextId uploadContextId, Action<string> onStatusTextChanged)
        {
            WebTaskId = webTaskId;
            ProjectFullPath = projectFullPath ?? throw new ArgumentNullException(nameof(projectFullPath));
            UploadContextId = uploadContextId;
            OnStatusTextChanged = onStatusTextChanged ?? throw new ArgumentNullException(nameof(onStatusTextChanged));
            
            // A null parameter array is not replaced, so AssignedParameters stays null, and
            // callers must allow for that.
            if(assignedParameters != null)
                AssignedParameters = assignedParameters;
        }
    }
}
