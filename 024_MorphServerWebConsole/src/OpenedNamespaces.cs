// Namespaces that files of the web console open (using) and that no file declares; none of the types those
// files name is known to belong to one of them, so they stand here empty (an empty namespace is seen only by
// the project that declares it).
namespace Morph.Server.BusinessLogic.Enums { }
namespace Morph.Server.FSLogic.DynamicLicensing { }
namespace Morph.Server.FSLogic.DynamicLicensing.Implementation { }
namespace Morph.Server.FSLogic.Exceptions { }
namespace Morph.Server.FSLogic.Models.Enums { }
