using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Services;

namespace TELTATRO.WebServiceKit
{
    /// <summary>
    /// Web service that answers browser requests with a script callback
    /// carrying the json output.
    /// </summary>
    public class DualWebService : WebService, IHttpHandler
    {
        #region Initialization

        /// <summary>
        /// Constructs the web service, performing any preliminary
        /// initialization required by the service.
        /// </summary>
        public DualWebService()
        {
            // Runs on every construction, so each new service instance re-points the shared paths
            // and registry and replaces WebApplication.Shared. Title is passed as the registry
            // root and is null here unless a derived class overrides it, because no setter has run
            // yet.
            WebApplication application = new WebApplication();
            application.StartupShared(Context, Title, "App_Data");
        }

        #endregion

        #region Protocol

        Dictionary<string, string> mQueryMap;
        object mJsonOutput;

        public Dictionary<string, string> QueryMap
        {
            get { return mQueryMap; }
        }

        /// <summary>
        /// Provides an object representation of the response
        /// to be returned to the service consumer.
        /// </summary>
        public object JsonOutput
        {
            get { return mJsonOutput; }
            set { mJsonOutput = value; }
        }

        /// <summary>
        /// Handles an http request made from the browser.
        /// </summary>
        public void ProcessRequest( HttpContext context )
        {
            int segmentCount;
            string methodName;
            Uri requestUri;

            // Break out the fields contained in the query.

            mQueryMap = new Dictionary<string, string>();
            
            // Reads Context rather than the context argument; the two are only expected to be the
            // same request.
            if ( !string.IsNullOrEmpty( Context.Request.Url.Query ) )
            {
                // Substring(1) drops the leading '?'. Empty segments, as in "a=1&&b=2", become
                // keys of empty string.
                string[] segments = Context.Request.Url.Query.Substring( 1 ).Split( '&' );

                foreach ( string segment in segments )
                {
                    int equalIndex = segment.IndexOf( '=' );
                    // A segment with no '=' is kept as a key with an empty value. For "x=1=2" the
                    // key is "x" and the value is "1=2", because only the first '=' splits.
                    string key = equalIndex < 0 ? segment : segment.Substring( 0, equalIndex );
                    string value = equalIndex < 0 ? string.Empty : segment.Substring( equalIndex + 1 );

                    // Values stay URL-escaped here; a repeated key keeps its last value.
                    mQueryMap[key] = value;
                }
            }

            // Dispatch the message based upon the last segment
            // which indicates the method name set out in the message.

            requestUri = context.Request.Url;
            segmentCount = requestUri.Segments.Length;
            // The method name is the last path segment. For "/Svc.asmx/GetItems" the segments are
            // "/", "Svc.asmx/" and "GetItems", so the name is "GetItems". A trailing slash would
            // leave the slash in the name.
            methodName = requestUri.Segments[segmentCount - 1];
            ProcessMethod( methodName );

            // Return the json object for consumption.

            BuildJsonOutput();
        }

        /// <summary>
        /// Processes the service request. Must identify the service method, validate
        /// and extract expected parameters from the service request, call the service
        /// method, and provide suitable output prior to returning back to the BuildJsonOutput
        /// method.
        /// </summary>
        /// <param name="methodName">
        /// The service method to process.
        /// </param>
        protected virtual void ProcessMethod( string methodName )
        {
        }

        /// <summary>
        /// Writes the reply as onComplete( "scriptID", body );. For OnComplete=cb and ScriptID=7
        /// with body {"a":1}, the reply is cb( "7", {"a":1} );.
        /// </summary>
        void BuildJsonOutput()
        {
            string onComplete = null;
            string scriptID = null;

            // The browser starts out supplying two arguments,
            // the javascript function that is supplied by the browser
            // and a scriptID identifier to associate this particular
            // service call with the garbage collection object that
            // was created to support the call. Per the protocol, in
            // order to pass everything back to the browser, we put them
            // back into the output.

            if ( mQueryMap.ContainsKey( "OnComplete" ) )
                onComplete = mQueryMap["OnComplete"];

            // OnComplete and ScriptID are read raw, without URL decoding, unlike
            // GetValueStringFromQueryMap.
            if ( mQueryMap.ContainsKey( "ScriptID" ) )
                scriptID = mQueryMap["ScriptID"];

            // The callback must be a plain (optionally dotted) script function name.

            if ( !string.IsNullOrEmpty( onComplete ) && !IsCallbackName( onComplete ) )
                throw new WebServiceException( "Invalid OnComplete callback name." );

            // Now, construct the complete message to return back to the browser.

            StringBuilder jsonString = new StringBuilder();
            // Only the script ID is string-encoded; the callback is limited by IsCallbackName. A
            // missing OnComplete gives an output that starts with "(".
            jsonString.AppendFormat("{0}( \"{1}\"", onComplete, HttpUtility.JavaScriptStringEncode(scriptID));

            if (JsonOutput != null)
            {
                // The body is inserted verbatim as script, so ToString must already return valid
                // JSON.
                string jsonBody = JsonOutput.ToString();
                jsonString.AppendFormat(", {0}", jsonBody);
            }

            jsonString.Append(" );");
            string jsonOutput = jsonString.ToString();

            Context.Response.ContentType = "text/javascript";
            // nosniff stops the browser from reading the reply as a type other than the declared
            // one.
            Context.Response.AddHeader("X-Content-Type-Options", "nosniff");
            Context.Response.Write(jsonOutput);
        }

        private static bool IsCallbackName( string name )
        {
            // Accepts identifiers such as "a.b_c$" but rejects "a..b", "1a" and anything with
            // brackets or parentheses.
            return Regex.IsMatch( name, @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$" );
        }

        #endregion

        #region Customization

        /// <summary>
        /// Supplies the title used when naming the service.
        /// </summary>
        public virtual string Title
        {
            get { return mTitle; }
            set
            {
                mTitle = value;
            }
        }
        string mTitle;

        /// <summary>
        /// Supplies the company used when naming the service.
        /// </summary>
        public virtual string Company
        {
            get { return mCompany; }
            set
            {
                mCompany = value;
            }
        }
        string mCompany;

        #endregion

        #region IHttpHandler

        /// <summary>
        /// A new instance is needed per request because the query map and output are per-request
        /// fields.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Looks up the string associated with the argument name.
        /// This method returns null when the key isn't found.
        /// </summary>
        /// <returns>
        /// The string value
        /// </returns>
        protected string GetValueStringFromQueryMap( string name )
        {
            string valueString = null;
            QueryMap.TryGetValue( name, out valueString );

            // The literal text "null", in any case, is read as a missing value.
            if ( string.Equals( valueString, "null", StringComparison.InvariantCultureIgnoreCase ) )
                valueString = null;

            // The value arrives escaped, so decode it.

            if ( valueString != null )
                valueString = Uri.UnescapeDataString( valueString );

            return valueString;
        }


        /// <summary>
        /// Looks up the string associated with the argument name and converts it to
        /// an integer. This method returns the specified defaultValue when 
        /// the key's string value isn't found or can't be converted into an integer.
        /// </summary>
        /// <returns>
        /// The string value converted into an integer value or the default.
        /// </returns>
        protected int GetValueIntFromQueryMap( string name, int defaultValue )
        {
            int ret = defaultValue;
            string valueString = null;

            if ( QueryMap.TryGetValue( name, out valueString ) )
            {
                // The value is parsed without URL decoding, so an escaped sign such as "%2D5"
                // falls back to the default.
                if ( !int.TryParse( valueString, out ret ) )
                    ret = defaultValue;
            }
            return ret;
        }


        /// <summary>
        /// Looks up the string associated with the argument name and converts it to
        /// a date/time value. This method returns DateTime.MinValue when 
        /// the key's string value isn't found or can't be converted into a DateTime.
        /// </summary>
        /// <returns>
        /// The string value converted into a time value or the DateTime.MinValue.
        /// </returns>
        protected DateTime GetValueDateTimeFromQueryMap( string name )
        {
            DateTime ret = DateTime.MinValue;
            string valueString = null;

            if ( QueryMap.TryGetValue( name, out valueString ) )
            {
                // UTC and GMT markers are removed before parsing, so the parsed time is not marked
                // as UTC.
                valueString = CoreKit.Url.SimpleUnescaped( valueString );

                valueString = valueString.Replace( "UTC", null );
                valueString = valueString.Replace( "GMT", null );

                if ( !DateTime.TryParse( valueString, out ret ) )
                    ret = DateTime.MinValue;
            }

            return ret;
        }
        #endregion
    }
}
