/*
 * Mutable holder for proxy host, port, login and password, with no checks on what is set.
 */
namespace Morph.CSContracts.OAuth2
{
    public class ProxyConfiguration
    {
        private string _ProxyHost = string.Empty;
        /// <summary>
        /// The port defaults to 222, while host, login and password start as empty strings rather
        /// than null.
        /// </summary>
        private int _ProxyPort = 222;
        private string _ProxyLogin = string.Empty;
        private string _ProxyPassword = string.Empty;

        public ProxyConfiguration()
        {
        }

        public string ProxyHost
        {
            get { return _ProxyHost; }
            set { _ProxyHost = value; }
        }

        public int ProxyPort
        {
            get { return _ProxyPort; }
            set { _ProxyPort = value; }
        }

        public string ProxyLogin
        {
            get { return _ProxyLogin; }
            set { _ProxyLogin = value; }
        }

        public string ProxyPassword
        {
            get { return _ProxyPassword; }
            set { _ProxyPassword = value; }
        }
    }
}
