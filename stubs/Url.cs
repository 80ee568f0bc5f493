/*
 * Stands in for the CMS (EPiServer): URL building, the UI path, the language selection and the
 * rewrite of a page's internal URL into its friendly one, /language/segment/.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using EPiServer.Core;

namespace EPiServer
{
    /// <summary>
    /// An absolute or relative URL whose query is edited as a collection
    /// </summary>
    public class UrlBuilder
    {
        // Null for a relative URL
        private readonly UriBuilder _absolute;

        public UrlBuilder(string url)
        {
            int query = url.IndexOf('?');
            QueryCollection = HttpUtility.ParseQueryString(query < 0 ? string.Empty : url.Substring(query + 1));
            Path = query < 0 ? url : url.Substring(0, query);
            if (Uri.IsWellFormedUriString(Path, UriKind.Absolute)) {
                _absolute = new UriBuilder(Path);
                Path = _absolute.Path;
            }
        }

        internal string Path { get; set; }

        public string Scheme {
            get { return _absolute.Scheme; }
            set { _absolute.Scheme = value; }
        }

        public int Port {
            get { return _absolute.Port; }
            set { _absolute.Port = value; }
        }

        public NameValueCollection QueryCollection { get; set; }

        public Uri Uri => new Uri(ToString(), _absolute == null ? UriKind.Relative : UriKind.Absolute);

        public override string ToString()
        {
            string query = QueryCollection.Count > 0 ? "?" + QueryCollection : string.Empty;
            if (_absolute == null) {
                return Path + query;
            }
            _absolute.Path = Path;
            _absolute.Query = query.TrimStart('?');
            return _absolute.Uri.AbsoluteUri;
        }
    }

    public static class UriSupport
    {
        /// <summary>
        /// Where the CMS's own pages, such as the plug-in settings editor, live
        /// </summary>
        public static Uri UIUrl { get; } = new Uri("http://localhost/ui/");

        public static string AddLanguageSelection(string url, string language)
        {
            UrlBuilder _url = new UrlBuilder(url);
            _url.QueryCollection["epslanguage"] = language;
            return _url.ToString();
        }
    }

    public static class Global
    {
        public static UrlRewriteProvider UrlRewriteProvider { get; } = new UrlRewriteProvider();
    }

    public class UrlRewriteProvider
    {
        /// <summary>
        /// Turns a page's internal URL into its friendly one in place
        /// </summary>
        public void ConvertToExternal(UrlBuilder url, PageReference pageLink, Encoding encoding)
        {
            PageData _page = DataFactory.Instance.GetPage(pageLink);
            url.Path = "/" + (url.QueryCollection["epslanguage"] ?? _page.LanguageBranch) + "/" + HttpUtility.UrlEncode(_page.URLSegment, encoding) + "/";
            url.QueryCollection.Remove("id");
            url.QueryCollection.Remove("epslanguage");
        }
    }
}
