/*
 * Signals a mistyped set password as a RepositoryProviderException; the parameterless constructor
 * passes a fixed message with an error code to the message constructor.
 */
namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>Ошибка при неверно набранном пароле изменения</summary>
    public class WrongSetPasswordException : RepositoryProviderException
    {
        public WrongSetPasswordException(string message) : base(message)
        {
        }

        public WrongSetPasswordException() : this("Неверно набран пароль для изменения (Set Password), код ошибки: 1012060201")
        {
        }
    }
}
