namespace Morph.Server.FSLogic.Converters;
