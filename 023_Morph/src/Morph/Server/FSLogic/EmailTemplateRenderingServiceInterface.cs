using Morph.Server.FSLogic.Models.EmailModels;

namespace Morph.Server.FSLogic;
