/*
 * Marks a page type class for HTTPS redirection. The parameterless constructor copies its defaults
 * from SecurePagesSettings.Instance, and named arguments at the usage site can override each
 * property afterwards. The module reads the attribute through reflection on every request, and a
 * new attribute object is built each time, so current settings are picked up then.
 */
using System;
using Dorvatix.SecurePages.Settings;

namespace Dorvatix.SecurePages.Attributes
{
    /// <summary>
    /// <para>Attribute that handles EPiServer pages should redirect to https or not</para>
    /// <para>By default it will redirect, it will return a 301 httpstatuscode, it will remove the EPiServer PageID parameter, it will remove the EPiServer Epslanguage parameter and it will use 443 for the SSL port</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class HttpsAttribute : Attribute
    {
        /// <summary>
        /// A flag that handles if the page should redirect to https or not
        /// </summary>
        public bool RedirectToHttps {
            get;
            set;
        }

        /// <summary>
        /// The status to return
        /// </summary>
        public string StatusCode {
            get;
            set;
        }

        /// <summary>
        /// Which port to use for HTTPS
        /// </summary>
        public int HttpsPort {
            get;
            set;
        }

        /// <summary>
        /// A flag that handles if the EPiServer PageID parameter should be removed from the url or not
        /// </summary>
        public bool RemoveEPiServerPageIDFromUrl {
            get;
            set;
        }

        /// <summary>
        /// A flag that handles if the EPiServer PageID Language parameter should be removed from the url or not
        /// </summary>
        public bool RemoveEPiServerEpsLanguageFromUrl {
            get;
            set;
        }

        /// <summary>
        /// Constructor that sets RedirectToHttps to true and takes the status code, the HTTPS port (443 if none is set) and the EPiServer parameter flags from the settings
        /// </summary>
        public HttpsAttribute()
        {
            // Defaults to true so that marking a class is enough; a derived page type can set it
            // to false to opt out of an inherited attribute.
            RedirectToHttps = true;
            StatusCode = SecurePagesSettings.Instance.StatusCode;
            // A null or empty port setting falls back to 443, while non-numeric text makes
            // int.Parse throw during attribute construction; inside the module that exception is
            // swallowed and no redirect happens.
            HttpsPort = (!string.IsNullOrEmpty(SecurePagesSettings.Instance.DefaultSSLPort)) ? int.Parse(SecurePagesSettings.Instance.DefaultSSLPort) : 443;
            RemoveEPiServerEpsLanguageFromUrl = SecurePagesSettings.Instance.RemoveEPiServerEpsLanguageFromUrl;
            // Both removal flags come straight from the settings, so unchecking them on the admin
            // page keeps id and epslanguage in the redirect URL.
            RemoveEPiServerPageIDFromUrl = SecurePagesSettings.Instance.RemoveEPiServerPageIDFromUrl;
        }
    }
}
