namespace TELTATRO.CoreKit
{
    /// <summary>
    /// Holds values that are looked up and set by property path.
    /// </summary>
    public interface IPropertyHolder
    {
        /// <summary>
        /// Returns the value at the path, or defValue when there is none.
        /// </summary>
        object TryGetProperty(PropertyPath path, object defValue);

        /// <summary>
        /// Sets the value at the path.
        /// </summary>
        void SetProperty(PropertyPath path, object value);
    }
}
