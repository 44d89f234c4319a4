namespace Morph.Server.FSLogic.Models.Mail;
