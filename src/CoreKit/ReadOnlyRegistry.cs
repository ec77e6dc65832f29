namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A registry that is only read, rooted at the given key path.
    /// </summary>
    public class ReadOnlyRegistry : Registry
    {
        /// <summary>
        /// The key path under which the registry's values stand.
        /// </summary>
        protected readonly PropertyPath mRootPath;

        /// <summary>
        /// Constructs the registry rooted at the key path, such as
        /// CurrentUser, Software, the company and the application.
        /// </summary>
        public ReadOnlyRegistry(PropertyPath rootPath)
        {
            mRootPath = rootPath;
        }
    }
}
