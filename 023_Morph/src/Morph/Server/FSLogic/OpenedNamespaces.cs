// Namespaces of the server logic that the mapping closures open (using) and that no file declares;
// no file names a type of them, so they stand here empty.
namespace Morph.Server.FSLogic.Attributors { }
namespace Morph.Server.FSLogic.Commands { }
namespace Morph.Server.FSLogic.Core { }
namespace Morph.Server.FSLogic.EventBusContracts { }
namespace Morph.Server.FSLogic.Exceptions { }
namespace Morph.Server.FSLogic.Events.CatalogEvents { }
namespace Morph.Server.FSLogic.Events.SpaceEvents { }
namespace Morph.Server.FSLogic.Events.SystemEvents { }
namespace Morph.Server.FSLogic.Execution { }
namespace Morph.Server.FSLogic.Extensions { }
namespace Morph.Server.FSLogic.Models.Projects { }
namespace Morph.Server.FSLogic.Models.SettingsEntities { }
namespace Morph.Server.FSLogic.Morphx { }
namespace Morph.Server.FSLogic.Operations { }
namespace Morph.Server.FSLogic.Parsers { }
namespace Morph.Server.FSLogic.Reporting { }
namespace Morph.Server.FSLogic.ServiceObjects { }
namespace Morph.Server.FSLogic.Services.SpaceManagement { }
namespace Morph.Server.FSLogic.ServiceObjects.Messaging { }
namespace Morph.Server.FSLogic.ServiceObjects.Messaging.Publication { }
namespace Morph.Server.FSLogic.TaskXml { }
namespace Morph.Server.FSLogic.Utils { }
namespace Morph.Server.FSLogic.Utils.Common { }
namespace Morph.Server.FSLogic.Utils.Diagnostics.Metrics { }
namespace Morph.Server.FSLogic.Validators { }
