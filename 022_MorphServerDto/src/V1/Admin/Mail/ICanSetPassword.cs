/*
 * Contract for objects exposing a readable and writable Password string.
 */
namespace Morph.Server.Dto.V1.Admin.Mail;

public interface ICanSetPassword
{
    string Password { get; set; }
}
