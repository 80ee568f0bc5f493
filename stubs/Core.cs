/*
 * Stands in for the CMS (EPiServer): pages, the references to them and the store that serves
 * them, with only the members that Dorvatix.SecurePages and its example site call.
 */
using System.Collections.Concurrent;
using EPiServer.Core;

namespace EPiServer.Core
{
    public class PageReference
    {
        public PageReference(int id)
        {
            ID = id;
        }

        public int ID { get; }

        /// <summary>
        /// Reads the page id from the URL's id query parameter; a URL without one gives an empty reference
        /// </summary>
        public static PageReference ParseUrl(string url)
        {
            int.TryParse(new UrlBuilder(url).QueryCollection["id"], out int id);
            return new PageReference(id);
        }

        public static bool IsNullOrEmpty(PageReference pageLink)
        {
            return pageLink == null || pageLink.ID <= 0;
        }
    }

    public class PageData
    {
        public PageReference PageLink { get; set; }

        public string LanguageBranch { get; set; }

        /// <summary>
        /// The name that the page's friendly URL uses
        /// </summary>
        public string URLSegment { get; set; }

        /// <summary>
        /// The internal URL of the page, served by the site's page template
        /// </summary>
        public string StaticLinkURL => "/page?id=" + PageLink.ID;
    }
}

namespace EPiServer
{
    public class DataFactory
    {
        private readonly ConcurrentDictionary<int, PageData> _pages = new ConcurrentDictionary<int, PageData>();

        public static DataFactory Instance { get; } = new DataFactory();

        public PageData GetPage(PageReference pageLink)
        {
            return _pages[pageLink.ID];
        }

        public void Save(PageData page)
        {
            _pages[page.PageLink.ID] = page;
        }
    }
}
