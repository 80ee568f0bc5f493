/*
 * Holds the add-on's default redirect options in one shared, lazily built instance, which
 * EPiServer's plug-in settings store fills in on every read of Instance. The constructor sets
 * hard-coded defaults and subscribes to the settings-changed event. That event's handler clears
 * the cached instance so the next read builds a fresh one. The nested controls give the admin page
 * matching starting values for its inputs.
 */
using System;
using System.Web.UI.WebControls;
using EPiServer.PlugIn;

namespace Dorvatix.SecurePages.Settings
{
    [GuiPlugIn(DisplayName = "Secure Pages settings", Area = PlugInArea.None)]
    public class SecurePagesSettings
    {
        /// <summary>
        /// Cached object returned by Instance; it stays null until the first read and is reset to
        /// null whenever plug-in settings change.
        /// </summary>
        private static SecurePagesSettings _instance;

        [PlugInProperty(Description = "Status code", AdminControl = typeof(StatusCodeTextBox), AdminControlValue = "Text")]
        public string StatusCode { get; set; }

        [PlugInProperty(Description = "Default SSL port", AdminControl = typeof(SSLPortTextBox), AdminControlValue = "Text")]
        public string DefaultSSLPort { get; set; }

        [PlugInProperty(Description = "Remove EPiServer epslanguage from Url", AdminControl = typeof(TrueCheckBox), AdminControlValue = "Checked")]
        public bool RemoveEPiServerEpsLanguageFromUrl { get; set; }

        [PlugInProperty(Description = "Remove EPiServer PageID from Url", AdminControl = typeof(TrueCheckBox), AdminControlValue = "Checked")]
        public bool RemoveEPiServerPageIDFromUrl { get; set; }

        internal class TrueCheckBox : CheckBox
        {
            public TrueCheckBox()
            {
                Checked = true;
            }
        }

        internal class StatusCodeTextBox : TextBox
        {
            public StatusCodeTextBox()
            {
                // The whole status line, not just the number, because the module assigns this text
                // directly to Response.Status.
                Text = "301 Moved Permanently";
                Width = new Unit(400);
            }
        }

        internal class SSLPortTextBox : TextBox
        {
            public SSLPortTextBox()
            {
                Text = "443";
                Width = new Unit(25);
            }
        }

        public SecurePagesSettings()
        {
            // The cache reset is only wired up once some instance has been constructed, which
            // first happens on a read of Instance.
            PlugInSettings.SettingsChanged -= PlugInSettingsSettingsChanged;
            PlugInSettings.SettingsChanged += PlugInSettingsSettingsChanged;
            StatusCode = "301 Moved Permanently";
            DefaultSSLPort = "443";
            RemoveEPiServerEpsLanguageFromUrl = true;
            RemoveEPiServerPageIDFromUrl = true;
        }

        static void PlugInSettingsSettingsChanged(object sender, EventArgs e)
        {
            _instance = null;
        }

        public static SecurePagesSettings Instance
        {
            get
            {
                SecurePagesSettings _settings = _instance;
                if (_settings == null) {
                    _instance = _settings = new SecurePagesSettings();
                }
                // This runs on every read, not only after creation, so stored admin values
                // overwrite the constructor defaults each time Instance is used.
                PlugInSettings.AutoPopulate(_settings);
                return _settings;
            }
        }
    }
}
