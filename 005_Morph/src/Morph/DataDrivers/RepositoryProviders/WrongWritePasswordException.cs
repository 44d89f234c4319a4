/*
 * Signals a mistyped write password as a RepositoryProviderException; the parameterless
 * constructor passes a fixed message with an error code to the message constructor.
 */
namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>Ошибка при неверно набранном пароле записи</summary>
    public class WrongWritePasswordException : RepositoryProviderException
    {
        public WrongWritePasswordException(string message) : base(message)
        {
        }

        public WrongWritePasswordException() : this("Неверно набран пароль для записи (Write Password), код ошибки: 1012060201")
        {
        }
    }
}
