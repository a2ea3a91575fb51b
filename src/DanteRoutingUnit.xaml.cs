/*
 * Adds one label per named receive channel of a unit, showing its name and its routing, and hides
 * the element named exception once any label is added.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    public partial class DanteRoutingUnit : UserControl
    {
        infoLabel t;
        public RemoteUnit _r;
        public DanteRoutingUnit(RemoteUnit r)
        {
            this.InitializeComponent();
            this._r = r;
            // Labels sit 35 units apart by channel index, so an unnamed channel leaves a gap.
            for (int z = 0; z < this._r.inChans; z++)
            {
                if (string.IsNullOrEmpty(_r.outNames[z]) == false)
                {
                    t = new infoLabel("rxnames" + z.ToString(), _r.outNames[z], _r.receiverMaps[z], "");
                    Canvas.SetTop(t, 35 * z);
                    canvass.Children.Add(t);
                    exception.Visibility = Visibility.Collapsed;
                }

            }
        }
    }
}
