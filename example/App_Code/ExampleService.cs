/*
 * Answers three method names by building a JSON object as text in JsonOutput and leaves it unset
 * for any other name, which the tests expect to come back as only the callback and script id. Echo
 * reports query values and two paths. GetSetting reads one attribute from a site configuration,
 * and SetSetting changes it and saves. All text values go through Json, so each one is quoted and
 * escaped or becomes the null literal.
 */
using System.Web;
using TELTATRO.CoreKit;
using TELTATRO.WebServiceKit;

/// <summary>
/// Example service: answers Echo, GetSetting and SetSetting with a json object.
/// </summary>
public class ExampleService : DualWebService
{
    public override string Title
    {
        get { return "Example"; }
    }

    protected override void ProcessMethod(string methodName)
    {
        // Read once for both setting methods; Echo does not use it.
        string name = GetValueStringFromQueryMap("name");

        if (methodName == "Echo")
        {
            // The tests expect a count of "x" to give 0 and a missing when to print as
            // 0001-01-01T00:00:00.
            JsonOutput = "{\"text\":" + Json(GetValueStringFromQueryMap("text"))
                + ",\"count\":" + GetValueIntFromQueryMap("count", 0)
                + ",\"when\":" + Json(GetValueDateTimeFromQueryMap("when").ToString("yyyy-MM-ddTHH:mm:ss"))
                + ",\"requestUrl\":" + Json(WebApplication.Shared.RequestUrl.ToString())
                + ",\"tempPath\":" + Json(Url.ApplicationTempPath.ToString()) + "}";
        }
        else if (methodName == "GetSetting")
        {
            WebSiteConfiguration configuration = new WebSiteConfiguration(GetValueStringFromQueryMap("site"), "~");
            // A missing attribute gives "none"; the tests check this with the name Missing.
            JsonOutput = "{\"value\":" + Json(configuration.LookupAttributeString(name, "none"))
                + ",\"enabled\":" + (configuration.LookupAttributeBool(name) ? "true" : "false")
                + ",\"filePath\":" + Json(configuration.FilePath.ToString()) + "}";
        }
        else if (methodName == "SetSetting")
        {
            string value = GetValueStringFromQueryMap("value");
            WebSiteConfiguration configuration = new WebSiteConfiguration(GetValueStringFromQueryMap("site"), "~");
            configuration.SetAttribute(name, value);
            // Impersonation is switched on only when the parameter is exactly "true", so a missing
            // parameter turns it off.
            configuration.SetImpersonation(GetValueStringFromQueryMap("impersonate") == "true");
            // Saved before answering, so the file on disk already holds the change when the reply
            // arrives, which the tests rely on.
            configuration.Save();
            JsonOutput = "{\"name\":" + Json(name) + ",\"value\":" + Json(value) + "}";
        }
    }

    static string Json(string value)
    {
        // With true, JavaScriptStringEncode also adds the surrounding double quotes, so hi there
        // becomes "hi there".
        return value == null ? "null" : HttpUtility.JavaScriptStringEncode(value, true);
    }
}
