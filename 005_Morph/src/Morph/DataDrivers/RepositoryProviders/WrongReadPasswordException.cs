/*
 * Signals a mistyped read password as a RepositoryProviderException; the parameterless constructor
 * passes a fixed message with an error code to the message constructor.
 */
namespace Morph.DataDrivers.RepositoryProviders
{
    /// <summary>Ошибка при неверно набранном пароле чтения</summary>
    public class WrongReadPasswordException : RepositoryProviderException
    {
        public WrongReadPasswordException(string message) : base(message)
        {
        }

        public WrongReadPasswordException() : this("Неверно набран пароль для чтения (Read Password), код ошибки: 1012060201")
        {
        }
    }
}
