// Stand-in for MahApps.Metro's MetroWindow: a plain WPF Window, with no Metro chrome or styling.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
