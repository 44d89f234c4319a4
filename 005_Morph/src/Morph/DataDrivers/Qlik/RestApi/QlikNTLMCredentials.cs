/*
 * Carries either an explicit login and password for NTLM or Negotiate, or a flag that asks for the
 * Windows default credentials. AutheticateAsync reads UseDefault first and uses Login and Password
 * only when it is false.
 */
using System;

namespace Morph.DataDrivers.Qlik.RestApi
{
    public class QlikNTLMCredentials
    {
        private readonly string login;
        private readonly string password;
        private bool useDefault;

        /// <summary>
        /// Leaves login and password null. It is reached only through DefaultCredentials, so a
        /// UseDefault of true goes with a null Login and Password.
        /// </summary>
        QlikNTLMCredentials()
        {
        }

        public QlikNTLMCredentials(string login, string password)
        {
            if (login == null) throw new ArgumentNullException(nameof(login));
            if (password == null) throw new ArgumentNullException(nameof(password));
            this.login = login;
            this.password = password;
        }

        public string Login {
            get { return login; }
        }
        public string Password {
            get { return password; }
        }
        public bool UseDefault {
            get { return useDefault; }
        }

        void SetUseDefault(bool a) {
            useDefault = a;
        }

        public static QlikNTLMCredentials DefaultCredentials() {
            var r = new QlikNTLMCredentials();
            r.SetUseDefault(true);
            return r;
        }
    }
}
