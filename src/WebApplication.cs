using System;
using System.Web;
using System.Web.UI;
using TELTATRO.CoreKit;

namespace TELTATRO.WebServiceKit
{
    /// <summary>
    /// Keeps track of the shared web application, pointing the platform
    /// paths and the registry at the site's application data folder and
    /// noting the url of the service.
    /// </summary>
    public class WebApplication : Controller
    {
        #region Construction and Destruction

        /// <summary>
        /// Constructs the web application.
        /// </summary>
        public WebApplication()
        {
        }
        #endregion

        #region Startup



        /// <summary>
        /// Configures the shared application object and sets up the Startup Folder Platform
        /// paths and the Server/App_Data Registry.
        /// </summary>
        public void StartupShared(HttpContext context, string registryRoot = "GenericService", string applicationFolder = "App_Data")
        {
            // Last caller wins; this instance becomes Shared before any setup below can fail.
            smShared = this;
            // For a site at C:\site\, the paths below all point at C:\site\App_Data, with temp
            // files under App_Data\Temp.
            Url startupUrl = new Url(context.Request.PhysicalApplicationPath);
            startupUrl = startupUrl.AddFolder(applicationFolder);

            Url.ExecutablePath = new Url(context.Request.PhysicalPath);

            Url.StartupPath = startupUrl;
            Url.CommonApplicationDataPath = startupUrl;
            Url.ApplicationTempPath = startupUrl.AddFolder("Temp");
            Url.UserApplicationDataPath = startupUrl;
            Url.UserDocumentsPath = startupUrl;

            // Configure the Server/App_Data Registry for this application.
            // Uses the specifed registryRoot in the Software tree.

            try
            {
                PropertyPath rootKeyValues = new PropertyPath();
                rootKeyValues.Add("CurrentUser");
                rootKeyValues.Add("Software");
                rootKeyValues.Add("TorbeTra Software");
                rootKeyValues.Add(registryRoot);

                // Any failure building the registry is swallowed, leaving Registry.Shared as it
                // was.
                Registry.Shared = new ReadOnlyRegistry(rootKeyValues);
            }
            catch (Exception)
            {
            }

            // Note the respective service url for this application.
            string localUrl = context.Request.Url.ToString();
            // If ".asmx" is absent, serviceIndex is -1 and Substring takes the first four
            // characters of the url.
            int serviceIndex = localUrl.IndexOf(".asmx", StringComparison.InvariantCultureIgnoreCase);
            string asmxPath = localUrl.Substring(0, serviceIndex + ".asmx".Length);
            mRequestUrl = new Url(asmxPath);
        }

        #endregion

        #region Shared Application Object

        /// <summary>
        /// Returns the application object most recently started up
        /// through StartupShared.
        /// </summary>
        /// <returns>
        /// The application object in use.
        /// </returns>
        public static WebApplication Shared
        {
            get
            { return smShared; }
            internal set
            { smShared = value; }
        }
        private static WebApplication smShared;
        #endregion

        #region Request URL

        /// <summary>
        /// Returns the url for this service.
        /// </summary>
        public IUrl RequestUrl
        {
            get
            {
                return mRequestUrl;
            }
        }
        IUrl mRequestUrl;
        #endregion
    }
}
