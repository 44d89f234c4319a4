/*
 * Mail encryption choice; None is zero and so the default.
 */
namespace Morph.Server.Dto.V1.Admin.Mail
{
    public enum Encryption
    {
        None = 0,
        Secure = 1
    }
}
