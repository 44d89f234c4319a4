using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// представляет сервис работы с сессиями авторизации.
    /// </summary>
    public interface IAuthSessionService
    {
        /// <summary>
        /// получает авторизационную сессию по токену или null.
        /// также продлевает сессию, если timeoutInMinutes меньше чем остаток.
        /// </summary>
        StoredSession GetSessionByKeyOrDefault(string token, bool renew = true);

        /// <summary>
        /// регистрирует новую сессию и возвращает её.
        /// </summary>
        StoredSession OpenSession(AuthResult authResult);

        /// <summary>
        /// закрывает все сессии для данного системного аккаунта, если они существуют.
        /// </summary>
        /// <param name="authentificatedUserAccount">аккаунт</param>
        /// <param name="reason">причина закрытия.</param>
        /// <param name="exceptSessionToken">токен сессии, которую не закрывать</param>
        void CloseSessionsByUser(MorphUserIdentityBase authentificatedUserAccount, string reason, string exceptSessionToken = null);

        /// <summary>
        /// удаляет авторизационную сессию по её токену, если таковая существует.
        /// </summary>
        void CloseBySessionToken(string sessionToken);

        /// <summary>
        /// закрывает все авторизационные сессии для запароленного пространства. используется для того,
        /// чтобы сбросить информацию авторизации для некоторого запароленного пространства, чтобы при повторном
        /// входе в него потребовать пароля.
        /// </summary>
        void CloseSessionsForPasswordProtectedSpace(IServerSpace space, string reason);
    }
}
