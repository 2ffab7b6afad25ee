using System.Windows;

namespace TrueSuite
{
    /// <summary>
    /// The window that the suite's programs build their windows on.
    /// </summary>
    public class WindowBase : Window
    {
    }
}
