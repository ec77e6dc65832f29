/*
 * Runs the example site's methods over HTTP against one ExampleSite shared by every test in the
 * class, so the temporary web.config persists between these tests. Get fails on any status other
 * than 200 and returns the body. The tests check the callback wrapper, the content type and
 * nosniff headers, the defaults for bad or missing query values, the error for a callback that is
 * no plain name, and reading and writing settings.
 */
using System.Net;
using Xunit;

namespace TELTATRO.WebServiceKit.Tests;

/// <summary>
/// The kit's jobs, tried through the example site in its host as a browser would.
/// </summary>
public class ExampleSiteTests(ExampleSite site) : IClassFixture<ExampleSite>
{
    async Task<string> Get(string query)
    {
        HttpResponseMessage response = await site.Client.GetAsync(query);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task EchoAnswersWithTheCallback()
    {
        HttpResponseMessage response = await site.Client.GetAsync(
            "Echo?OnComplete=cb&ScriptID=7&text=hi%20there&count=5&when=2026-12-13%2010:00:00%20UTC");
        string body = await response.Content.ReadAsStringAsync();

        Assert.Equal("text/javascript", response.Content.Headers.ContentType?.MediaType);
        Assert.Equal("nosniff", Assert.Single(response.Headers.GetValues("X-Content-Type-Options")));
        // The body is the callback, a space, the quoted ScriptID and the object, so cb( "7", {...}
        // ).
        Assert.StartsWith("cb( \"7\", {\"text\":\"hi there\",\"count\":5,\"when\":\"2026-12-13T10:00:00\",", body);
        // requestUrl ends at Example.asmx without the method name, and tempPath ends in
        // App_Data/Temp.
        Assert.Matches("\"requestUrl\":\"[^\"]*/Example\\.asmx\",\"tempPath\":\"[^\"]*/App_Data/Temp\"} \\);$", body);
    }

    [Fact]
    public async Task QueryRules()
    {
        // The text "null" becomes JSON null, a non-number count becomes 0, and a missing when
        // gives the earliest date.
        Assert.Contains("{\"text\":null,\"count\":0,\"when\":\"0001-01-01T00:00:00\",", await Get("Echo?OnComplete=cb&text=null&count=x"));
        // Without OnComplete the callback name is empty, so the body starts with the parenthesis.
        Assert.StartsWith("( \"7\", {", await Get("Echo?ScriptID=7"));
        // An unknown method answers with the script id only.
        Assert.Equal("cb( \"7\" );", await Get("Unknown?OnComplete=cb&ScriptID=7"));
    }

    [Fact]
    public async Task CallbackThatIsNoNameIsAnError()
    {
        Assert.Equal(HttpStatusCode.InternalServerError, (await site.Client.GetAsync("Echo?OnComplete=alert(1)")).StatusCode);
    }

    [Fact]
    public async Task ReadsAndChangesTheSiteConfiguration()
    {
        string webConfig = Path.Combine(site.Folder, "web.config");

        // Greeting is expected to be set to Hello in the copied example web.config.
        Assert.Contains("{\"value\":\"Hello\",", await Get("GetSetting?OnComplete=cb&name=Greeting"));
        Assert.Contains("{\"value\":\"none\",", await Get("GetSetting?OnComplete=cb&name=Missing"));

        await Get("SetSetting?OnComplete=cb&name=Added&value=yes");
        Assert.Contains("<add key=\"Added\" value=\"yes\" />", File.ReadAllText(webConfig));

        // SetSetting without a value removes the key from the file; this step relies on the one
        // above having added it.
        await Get("SetSetting?OnComplete=cb&name=Added");
        Assert.DoesNotContain("Added", File.ReadAllText(webConfig));
    }
}
