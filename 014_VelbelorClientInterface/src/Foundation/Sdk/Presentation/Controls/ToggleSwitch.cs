// Written for the XAML in 014 (no file held it): an on/off switch.
using System.Windows.Controls.Primitives;

namespace Foundation.Sdk.Presentation.Controls
{
    public class ToggleSwitch : ToggleButton
    {
    }
}
