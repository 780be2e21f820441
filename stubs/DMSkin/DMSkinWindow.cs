// Stand-in for DMSkin's DMSkinWindow (DMSkin is served by no package registry): a plain Window,
// so that the windows deriving from it open with the system frame.
using System.Windows;

namespace DMSkin
{
    /// <summary>
    /// The base class of the program's windows.
    /// </summary>
    public class DMSkinWindow : Window
    {
    }
}
