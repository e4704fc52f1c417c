// Stand-in for MahApps.Metro: maps the MahApps XAML namespace
// (xmlns:controls="http://metro.mahapps.com/winfx/xaml/controls") to MahApps.Metro.Controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
