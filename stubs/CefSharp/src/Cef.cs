// Stand-in for CefSharp, the embedded Chromium browser, which is not rebuilt here: there is no
// browser process to start or stop, and no cookie store.
using System.Threading.Tasks;

namespace CefSharp
{
    public class CefSettings
    {
    }

    public static class Cef
    {
        public static bool Initialize(CefSettings settings)
        {
            return true;
        }

        public static void Shutdown()
        {
        }

        public static CookieManager GetGlobalCookieManager()
        {
            return new CookieManager();
        }
    }

    public class CookieManager
    {
        /// <summary>
        /// Answers the number of cookies deleted, always 0 as the stand-in keeps none.
        /// </summary>
        public Task<int> DeleteCookiesAsync(string url, string cookieName)
        {
            return Task.FromResult(0);
        }
    }
}
