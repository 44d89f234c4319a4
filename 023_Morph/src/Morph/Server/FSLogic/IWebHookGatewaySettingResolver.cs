using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.FSLogic;
