/*
 * Holds the cookie container from a successful Qlik authentication; the broker stores it through
 * SetCookies, and GetCookies returns that same container.
 */
using System.Net;
using System.Net.Http;
using Morph.DataDrivers.RestApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.Qlik.RestApi;

public class QlikApiSession {
    private CookieContainer cookies;

    public QlikApiSession() {
    }

    internal CookieContainer GetCookies() {
        return cookies;
    }

    internal void SetCookies(CookieContainer a) {
        cookies = a;
    }
}
