using System.Windows;

namespace updaterApp
{
    public partial class App : Application
    {
    }
}
