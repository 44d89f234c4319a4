/*
 * Sender address choice: same as the account by default, or other.
 */
namespace Morph.Server.Dto.V1.Admin.Mail;

public enum SendersEmailType
{
    SameAsAccount = 0,
    Other = 1
}
