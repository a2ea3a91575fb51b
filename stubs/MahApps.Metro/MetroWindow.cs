// Stand-in for MahApps.Metro, which no package registry here serves: only the MetroWindow type
// and the XAML namespace that RNAudioProperties.xaml uses. It is a plain WPF Window, no Metro styling.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
