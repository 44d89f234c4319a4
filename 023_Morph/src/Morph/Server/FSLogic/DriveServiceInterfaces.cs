namespace Morph.Server.FSLogic;
