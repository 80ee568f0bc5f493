/*
 * Runs each job against the example site as ../site starts it (./site test starts it, runs
 * these and stops it).
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Sends requests to the running site and checks the status code, Location header and body of each
/// response. The settings test edits the plug-in's stored values through the settings editor form,
/// which changes how later requests are redirected, and its finally block restores the defaults
/// that the other tests expect.
/// </summary>
public class SiteTests
{
    private const string Http = "http://127.0.0.1:8080";
    /// <summary>
    /// Redirects are not followed, so the 301 or 302 itself and its Location header are seen, and
    /// any server certificate is accepted.
    /// </summary>
    private static readonly HttpClient _client = new HttpClient(new HttpClientHandler {
        AllowAutoRedirect = false,
        ServerCertificateCustomValidationCallback = delegate { return true; }
    });

    private static HttpResponseMessage Get(string url) => _client.GetAsync(url).Result;

    /// <summary>
    /// Throws when the status is not a success code.
    /// </summary>
    private static string Show(string url) => _client.GetStringAsync(url).Result;

    [Fact]
    public void MarkedPageIsRedirectedToItsFriendlyUrlOnHttps()
    {
        // The expected URL drops id and epslanguage, keeps x, and shows no port because 443 is the
        // default for https.
        HttpResponseMessage response = Get(Http + "/page?id=2&epslanguage=sv&x=1");
        Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
        Assert.Equal("https://127.0.0.1/en/secure/?x=1", response.Headers.Location.ToString());
        Assert.DoesNotContain("/en/secure/", response.Content.ReadAsStringAsync().Result);
    }

    [Theory]
    [InlineData(Http + "/page?id=1")]
    [InlineData(Http + "/page?id=4")]
    [InlineData(Http + "/page?x=2")]
    [InlineData(Http + "/ui/settings?id=2")]
    [InlineData("https://127.0.0.1:8443/page?id=2")]
    public void UnmarkedOptedOutPagelessUiAndSecureRequestsAreLeftAlone(string url)
    {
        Assert.Null(Get(url).Headers.Location);
    }

    [Fact]
    public void NamedArgumentsSetTheStatusPortAndKeptParameters()
    {
        HttpResponseMessage response = Get(Http + "/page?id=3&epslanguage=sv&x=1");
        // The code and reason phrase are joined to match the attribute's StatusCode text.
        Assert.Equal("302 Found", (int)response.StatusCode + " " + response.ReasonPhrase);
        // Port 8443 comes from the attribute, and id stays because that attribute turns off its
        // removal.
        Assert.Equal("https://127.0.0.1:8443/en/checkout/?id=3&x=1", response.Headers.Location.ToString());
    }

    [Fact]
    public void PageTemplateShowsTheAbsoluteAndRelativeExternalUrls()
    {
        // Three lines: the URL segment, the absolute external URL and the relative one.
        Assert.Equal("plain\nhttp://127.0.0.1:8080/en/plain/\n/en/plain/\n", Show(Http + "/page?id=1"));
    }

    [Fact]
    public void SavedSettingsChangeTheNextRedirectAndABadPortStopsIt()
    {
        string editor = Show(Http + "/ui/settings");
        Assert.Contains("value=\"301 Moved Permanently\"", editor);
        Assert.Contains("value=\"443\"", editor);
        // By default both checkboxes are checked.
        Assert.Equal(2, Regex.Matches(editor, "checked=\"checked\"").Count);
        try {
            Save("302 Found", "8443", false);
            HttpResponseMessage response = Get(Http + "/page?id=2&x=1");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("https://127.0.0.1:8443/en/secure/?id=2&x=1", response.Headers.Location.ToString());

            // A port that is not a number stops the redirect, so the page is served with 200.
            Save("302 Found", "abc", true);
            response = Get(Http + "/page?id=2&x=1");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Null(response.Headers.Location);
        } finally {
            Save("301 Moved Permanently", "443", true);
        }
    }

    private static void Save(string statusCode, string port, bool removePageId)
    {
        // Copies the page's hidden fields whose names start with two underscores, so the postback
        // carries them along.
        Dictionary<string, string> form = Regex.Matches(Show(Http + "/ui/settings"), "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
            .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
        form["StatusCode"] = statusCode;
        form["DefaultSSLPort"] = port;
        // An unchecked checkbox is left out of the form, so a false removePageId saves that
        // setting as off.
        form["RemoveEPiServerEpsLanguageFromUrl"] = "on";
        if (removePageId)
            form["RemoveEPiServerPageIDFromUrl"] = "on";
        // Posting the button's name makes its Click handler run and store the values.
        form["Save"] = "Save";
        _client.PostAsync(Http + "/ui/settings", new FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();
    }
}
