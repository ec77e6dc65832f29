namespace TELTATRO.CoreKit
{
    /// <summary>
    /// The settings store of an application.
    /// </summary>
    public abstract class Registry
    {
        #region Shared Registry Object

        /// <summary>
        /// The registry in use by the application.
        /// </summary>
        public static Registry Shared
        {
            get { return smShared; }
            set { smShared = value; }
        }
        static Registry smShared;

        #endregion
    }
}
