namespace TELTATRO.CoreKit
{
    /// <summary>
    /// A location, such as a file path or a service url, whose text
    /// ToString returns.
    /// </summary>
    public interface IUrl
    {
    }
}
