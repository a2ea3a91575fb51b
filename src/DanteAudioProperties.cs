/*
 * Lists a device's name, model, IP, MAC, dantemodel and dantefw as fixed rows, then its
 * DanteRoutingUnit, all inside one ScrollViewer. These values are read once at construction, and
 * nothing here refreshes them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    // window of a plain Dante device: status and its receive channels with their subscriptions
    public class DanteAudioProperties : Window
    {
        public RemoteUnit _r;

        public DanteAudioProperties(RemoteUnit r)
        {
            this._r = r;
            this.Width = 600;
            this.Height = 600;

            StackPanel sp = new StackPanel();
            sp.Children.Add(new infoLabel("ctlName", "Name", r.userSuppliedName, ""));
            sp.Children.Add(new infoLabel("ctlModel", "Model", r.model, ""));
            sp.Children.Add(new infoLabel("ctlIpAddr", "IP Address", r.ip, ""));
            sp.Children.Add(new infoLabel("ctlMac", "MAC Addr", r.mac, ""));
            sp.Children.Add(new infoLabel("ctlDanteModel", "Dante Model", r.dantemodel, ""));
            sp.Children.Add(new infoLabel("ctlDanteFW", "Dante FW Ver", r.dantefw, ""));

            // DanteRoutingUnit places its rows on a Canvas, 35 apart
            DanteRoutingUnit routing = new DanteRoutingUnit(r);
            // A Canvas measures as zero size, so the StackPanel would give it no height. This line
            // reserves one 35-unit row per input channel; e.g. 8 channels reserve 280.
            routing.MinHeight = 35 * r.inChans;
            sp.Children.Add(routing);

            ScrollViewer sv = new ScrollViewer();
            sv.Content = sp;
            this.Content = sv;
        }
    }
}
