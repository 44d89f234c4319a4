/*
 * Contract for a server space: its names, root and task-log folders, security, settings,
 * locations, web page config and a JobCollection of ServerJob tasks. Security, settings and web
 * page config are get-only and are replaced wholesale through Set methods. The space can be
 * serialized to an XDocument or described in human-readable form. It extends IHasOnLogEvent, so
 * implementers also carry that log event contract.
 */
namespace Morph.Server.FSLogic.Interfaces {
    using System.Xml.Linq;
    using Morph.Scheduler;
    using Morph.Server.FSLogic.Models;
    using Morph.Server.FSLogic.Models.Spaces;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    
    
    /// a server space that has settings, security, tasks and a logs folder. we need the logs folder in the interface so we can set the log provider
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IServerSpace : Morph.Scheduler.IHasOnLogEvent {
        
        string Name { get; }
        
        /// <summary>
        /// Exposed alongside Name so callers can use the normalized form without computing it
        /// themselves.
        /// </summary>
        string NameNormalized { get; }
        
        Morph.Server.FSLogic.Models.Spaces.ServerSpaceSecurity SpaceSecurity { get; }
        
        string TasksLogsFolder { get; }
        
        string SpaceRootFolder { get; }
        
        Morph.Scheduler.JobCollection<Morph.Server.FSLogic.Models.ServerJob> SpaceTasks { get; }
        
        /// can the space execute tasks
        bool CanExecuteTasks { get; }
        
        /// can the space be deleted
        bool CanBeDeleted { get; }
        
        string ChangeLogsFolder(string logsRootFolder);
        
        void SetSpaceSecurity(Morph.Server.FSLogic.Models.Spaces.ServerSpaceSecurity newSpaceSecurity);
        
        System.Xml.Linq.XDocument XmlSerialize();
        
        void DropSpace();
        
        Morph.Server.FSLogic.Models.Spaces.ServerSpaceSetting SpaceSettings { get; }
        
        Morph.Server.FSLogic.Models.Spaces.LocationsCollection Locations { get; }
        
        Morph.Server.FSLogic.Models.Spaces.WebPagesConfig WebPagesConfig { get; }
        
        void SetSpaceSettings(Morph.Server.FSLogic.Models.Spaces.ServerSpaceSetting settings);
        
        void SetWebPagesConfig(Morph.Server.FSLogic.Models.Spaces.WebPagesConfig config);
        
        Morph.Scheduler.HumanReadableDescription ToHumanReadable();
        
        /// <summary>
        /// Takes a settings and security pair and returns a HumanReadableDescription, the same type
        /// that ToHumanReadable produces for the space as a whole.
        /// </summary>
        Morph.Scheduler.HumanReadableDescription FindChanged(Morph.Server.FSLogic.Models.Spaces.ServerSpaceSetting serverSettings, Morph.Server.FSLogic.Models.Spaces.ServerSpaceSecurity spaceSecurity);
    }
}
