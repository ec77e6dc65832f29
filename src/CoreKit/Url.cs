using System;
using System.IO;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A file path or url, together with the platform paths that the
    /// application uses.
    /// </summary>
    public class Url : IUrl
    {
        string mText;

        #region Construction

        /// <summary>
        /// Constructs the url from its text.
        /// </summary>
        public Url(string text)
        {
            mText = text;
        }

        #endregion

        #region Folders

        /// <summary>
        /// Returns a new url with the folder added after one separator, so
        /// /site/ with App_Data gives /site/App_Data.
        /// </summary>
        public Url AddFolder(string folder)
        {
            return new Url(Path.Combine(mText, folder));
        }

        /// <summary>
        /// Returns the text of the url.
        /// </summary>
        public override string ToString()
        {
            return mText;
        }

        /// <summary>
        /// Returns the text with its %XX escapes decoded.
        /// </summary>
        public static string SimpleUnescaped(string text)
        {
            return Uri.UnescapeDataString(text);
        }

        #endregion

        #region Platform Paths

        /// <summary>
        /// The path of the running program or page.
        /// </summary>
        public static Url ExecutablePath { get; set; }

        /// <summary>
        /// The folder the application starts up from.
        /// </summary>
        public static Url StartupPath { get; set; }

        /// <summary>
        /// The folder of the data shared by all users.
        /// </summary>
        public static Url CommonApplicationDataPath { get; set; }

        /// <summary>
        /// The folder of the application's temporary files.
        /// </summary>
        public static Url ApplicationTempPath { get; set; }

        /// <summary>
        /// The folder of the current user's application data.
        /// </summary>
        public static Url UserApplicationDataPath { get; set; }

        /// <summary>
        /// The folder of the current user's documents.
        /// </summary>
        public static Url UserDocumentsPath { get; set; }

        #endregion
    }
}
