/*
 * WPF user control whose visual elements are defined in its paired XAML markup.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;

namespace WpfApp3;

public partial class EqFader : UserControl
{
    public EqFader()
    {
        // Loads the XAML-defined elements; must run before any code uses them.
        InitializeComponent();
    }

    private void SendLevel(object sender, DragCompletedEventArgs e)
    {
    }
}
