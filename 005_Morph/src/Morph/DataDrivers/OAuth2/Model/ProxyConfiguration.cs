/*
 * Mutable holder for proxy host, port, login and password, which OAuth2Helper fills from a
 * connector; the string fields start as empty strings rather than null.
 */
namespace Morph.DataDrivers.OAuth2.Model
{
    public class ProxyConfiguration
    {
        private string proxyHost = string.Empty;
        
        /// <summary>
        /// Default port; OAuth2Helper overwrites it whenever it builds a proxy block.
        /// </summary>
        private int proxyPort = 222;
        
        private string proxyLogin = string.Empty;
        
        private string proxyPassword = string.Empty;

        public string ProxyHost
        {
            get { return this.proxyHost; }
            set { this.proxyHost = value; }
        }

        public int ProxyPort
        {
            get { return this.proxyPort; }
            set { this.proxyPort = value; }
        }

        public string ProxyLogin
        {
            get { return this.proxyLogin; }
            set { this.proxyLogin = value; }
        }

        public string ProxyPassword
        {
            get { return this.proxyPassword; }
            set { this.proxyPassword = value; }
        }
    }
}
