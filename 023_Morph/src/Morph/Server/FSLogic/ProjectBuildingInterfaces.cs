using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic;
