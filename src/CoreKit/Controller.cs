namespace TELTATRO.CoreKit
{
    /// <summary>
    /// Base class of the kit's controllers, such as the web application
    /// and the web site configuration.
    /// </summary>
    public abstract class Controller
    {
    }
}
