/*
 * The host's part of an example site for Dorvatix.SecurePages: a few page types, the pages that
 * the CMS stand-in serves, the page template at their internal URL, and the plug-in settings
 * editor under the UI path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Dorvatix.SecurePages.Attributes;
using Dorvatix.SecurePages.HttpModule;
using Dorvatix.SecurePages.Settings;
using EPiServer;
using EPiServer.Core;
using EPiServer.PlugIn;

namespace Example
{
    public class PlainPage : PageData { }

    [Https]
    public class SecurePage : PageData { }

    [Https(StatusCode = "302 Found", HttpsPort = 8443, RemoveEPiServerPageIDFromUrl = false)]
    public class CheckoutPage : PageData { }

    [Https(RedirectToHttps = false)]
    public class OptOutPage : SecurePage { }

    /// <summary>
    /// Puts the site's pages into the CMS before the first request
    /// </summary>
    public class SitePages : IHttpModule
    {
        static SitePages()
        {
            Add(new PlainPage(), 1, "plain");
            Add(new SecurePage(), 2, "secure");
            Add(new CheckoutPage(), 3, "checkout");
            Add(new OptOutPage(), 4, "opt-out");
        }

        private static void Add(PageData page, int id, string urlSegment)
        {
            page.PageLink = new PageReference(id);
            page.LanguageBranch = "en";
            page.URLSegment = urlSegment;
            DataFactory.Instance.Save(page);
        }

        public void Init(HttpApplication context) { }

        public void Dispose() { }
    }

    /// <summary>
    /// The template at a page's internal URL: shows the page's name and its absolute and relative external URLs
    /// </summary>
    public class PageTemplate : IHttpHandler
    {
        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            PageReference _pageLink = PageReference.ParseUrl(context.Request.Url.ToString());
            if (PageReference.IsNullOrEmpty(_pageLink))
                throw new HttpException(404, "No page");
            PageData _page = DataFactory.Instance.GetPage(_pageLink);
            context.Response.ContentType = "text/plain";
            context.Response.Write(_page.URLSegment + "\n" + RedirectToSSLHttpModule.GetExternalUrl(_page, true) + "\n" + RedirectToSSLHttpModule.GetExternalUrl(_page, false) + "\n");
        }
    }

    /// <summary>
    /// The plug-in settings editor: each [PlugInProperty] property is edited through its AdminControl, and Save stores the values
    /// </summary>
    public class SettingsEditor : Page
    {
        private static readonly Type _plugIn = typeof(SecurePagesSettings);
        private readonly Dictionary<string, Tuple<Control, PropertyInfo>> _inputs = new Dictionary<string, Tuple<Control, PropertyInfo>>();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            HtmlForm _form = new HtmlForm();
            Controls.Add(_form);
            _form.Controls.Add(new LiteralControl("<h1>" + _plugIn.GetCustomAttribute<GuiPlugInAttribute>().DisplayName + "</h1>"));
            IDictionary<string, object> _saved = PlugInSettings.Load(_plugIn);
            foreach (PropertyInfo _property in _plugIn.GetProperties()) {
                PlugInPropertyAttribute _attribute = _property.GetCustomAttribute<PlugInPropertyAttribute>();
                if (_attribute == null)
                    continue;
                Control _input = (Control)Activator.CreateInstance(_attribute.AdminControl);
                _input.ID = _property.Name;
                PropertyInfo _value = _attribute.AdminControl.GetProperty(_attribute.AdminControlValue);
                if (_saved.ContainsKey(_property.Name))
                    _value.SetValue(_input, _saved[_property.Name]);
                _form.Controls.Add(new LiteralControl("<p>" + _attribute.Description + " "));
                _form.Controls.Add(_input);
                _inputs[_property.Name] = Tuple.Create(_input, _value);
            }
            Button _save = new Button { ID = "Save", Text = "Save" };
            _save.Click += (sender, args) => PlugInSettings.Save(_plugIn, _inputs.ToDictionary(i => i.Key, i => i.Value.Item2.GetValue(i.Value.Item1)));
            _form.Controls.Add(_save);
        }
    }
}
