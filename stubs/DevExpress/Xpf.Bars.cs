// Stand-in for DevExpress.Xpf.Bars: bar items as plain buttons, with content and command.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Bars
{
    public class BarButtonItem : Button
    {
    }

    // IsChecked binds two-way by default and is toggled before the command runs.
    public class BarCheckItem : ToggleButton
    {
    }
}
