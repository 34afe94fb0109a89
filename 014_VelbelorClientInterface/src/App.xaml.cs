// The application (no file held it). The start that creates the container and runs the launch
// strategies is not written yet.
using System.Windows;

namespace Velbelor.Client.Interface
{
    public partial class App : Application
    {
    }
}
