using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A path of named parts leading to a property, such as attribute.Greeting.
    /// </summary>
    public class PropertyPath
    {
        List<string> mParts;

        #region Construction

        /// <summary>
        /// Constructs the path from the given parts, in order.
        /// </summary>
        public PropertyPath(params string[] parts)
        {
            mParts = new List<string>(parts);
        }

        #endregion

        #region Parts

        /// <summary>
        /// Adds a part to the end of the path.
        /// </summary>
        public void Add(string part)
        {
            mParts.Add(part);
        }

        /// <summary>
        /// Returns the part at the index, or null past the end of the path.
        /// </summary>
        public string TryGetAt(int index)
        {
            return index >= 0 && index < mParts.Count ? mParts[index] : null;
        }

        /// <summary>
        /// Returns the last part of the path.
        /// </summary>
        public string Last
        {
            get { return mParts[mParts.Count - 1]; }
        }

        #endregion
    }
}
