/*
 * On each request's BeginRequest, finds the CMS page behind the URL and checks its class for an
 * HttpsAttribute with RedirectToHttps set. If found, it writes the attribute's status line and a
 * Location header pointing at the page's external URL, using the https scheme and the attribute's
 * port, and ends the request so that the page is not rendered. The query string of the original
 * request is carried over, with id and epslanguage optionally removed. Requests already on a
 * secure connection, or whose URL contains the UI path, are left alone. GetExternalUrl builds the
 * absolute friendly URL from the current request's host.
 */
using System;
using System.Text;
using System.Web;
using EPiServer;
using EPiServer.Core;
using Dorvatix.SecurePages.Attributes;
using System.Text.RegularExpressions;

namespace Dorvatix.SecurePages.HttpModule
{
    /// <summary>
    /// <para>The HttpModule that redirects request to HTTPS</para>
    /// </summary>
    public class RedirectToSSLHttpModule : IHttpModule
    {
        private void context_BeginRequest(object sender, EventArgs e)
        {
            try {

                // sender is the HttpApplication that Init registered this handler on.
                HttpContext _httpContext = (sender as HttpApplication).Context;

                //Let's see if we actually should handle this at all
                bool _keepGoing = !_httpContext.Request.IsSecureConnection && !_httpContext.Request.Url.ToString().Contains(UriSupport.UIUrl.PathAndQuery);

                //Abort if we are in wrong context
                if (!_keepGoing)
                    return;

                PageReference _currentPageReference = PageReference.ParseUrl(_httpContext.Request.Url.ToString());

                //Check that a valid page is requested
                _keepGoing = !PageReference.IsNullOrEmpty(_currentPageReference);

                //Abort if no valid page was found
                if (!_keepGoing)
                    return;

                PageData _currentPageData = DataFactory.Instance.GetPage(_currentPageReference);

                // The lookup uses the runtime type of the page data, so the attribute on the typed
                // page class, or on a base class, decides.
                HttpsAttribute _httpsAttribute = GetHttpsAttributeForPage(_currentPageData);

                //Check if page has the HttpsAttribute
                _keepGoing = (_httpsAttribute != null && _httpsAttribute.RedirectToHttps);

                if (_keepGoing) {
                    UrlBuilder _currentHttpUrl = new UrlBuilder(_httpContext.Request.Url.ToString());
                    // The target starts from the page's absolute external address, and only the
                    // scheme and port are replaced below.
                    UrlBuilder _newHttpsUrl = new UrlBuilder(GetExternalUrl(_currentPageData, true));

                    _newHttpsUrl.Scheme = "https";
                    _newHttpsUrl.Port = _httpsAttribute.HttpsPort;

                    //Apply existing parameters to url
                    _newHttpsUrl.QueryCollection = _currentHttpUrl.QueryCollection;

                    //Check if the EPiServer PageID parameter should be removed
                    if (_httpsAttribute.RemoveEPiServerPageIDFromUrl) {
                        _newHttpsUrl.QueryCollection.Remove("id");
                    }

                    //Check if the EPiServer PageID Language parameter should be removed
                    if (_httpsAttribute.RemoveEPiServerEpsLanguageFromUrl) {
                        _newHttpsUrl.QueryCollection.Remove("epslanguage");
                    }

                    //Let's add the new status code
                    HttpContext.Current.Response.Status = _httpsAttribute.StatusCode;

                    //Let's do the redirect
                    HttpContext.Current.Response.AddHeader("Location", _newHttpsUrl.ToString());
                    _httpContext.ApplicationInstance.CompleteRequest();

                }
            } catch {

                //SWALLOW IT
            }
        }

        private HttpsAttribute GetHttpsAttributeForPage(PageData pageData)
        {
            object[] _attributeArrayFromClass = pageData.GetType().GetCustomAttributes(typeof(HttpsAttribute), true);
            // Returns the first HttpsAttribute found, or null when the class and its bases carry
            // none.
            return (_attributeArrayFromClass.Length > 0) ? _attributeArrayFromClass[0] as HttpsAttribute : null;
        }


        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
        }


        public void Dispose()
        {
        }

        /// <summary>
        /// Helper function that gets you external URL for page data
        /// </summary>
        /// <param name="pageData">Page data to get URL for</param>
        /// <param name="absolute">Whether to return absolute url</param>
        /// <returns></returns>
        public static string GetExternalUrl(PageData pageData, bool absolute)
        {
            HttpRequest _currentRequest = HttpContext.Current.Request;
            string _urlString = _currentRequest.Url.ToString();
            UrlBuilder _newUrl = new UrlBuilder(UriSupport.AddLanguageSelection(pageData.StaticLinkURL, pageData.LanguageBranch));

            Global.UrlRewriteProvider.ConvertToExternal(_newUrl, pageData.PageLink, Encoding.UTF8);

            // A relative URL from the rewrite provider gets the current request's scheme, host and
            // port put in front of it.
            if (absolute && !_newUrl.Uri.IsAbsoluteUri) {

                // Searching for LocalPath only after "://" keeps a match inside the scheme from
                // cutting the prefix short; for a LocalPath of "/" the first slash after the host
                // marks the end of the prefix.
                int _authorityEnd = _urlString.IndexOf("://") + 3;
                string applicationUrl = _urlString.Substring(0, _urlString.IndexOf(_currentRequest.Url.LocalPath, _authorityEnd));
                // Any ":443" text in the prefix is removed, not only a trailing port.
                return Regex.Replace(applicationUrl, ":443", string.Empty) + _newUrl.ToString();
            } else {
                return _newUrl.ToString();
            }
        }

    }
}
