/*
 * Shows a controller's name, model, firmware version, IP and MAC in rows, with a ControlUpdate
 * panel beneath. For two specific model strings, a scrollable nxc1rPresetEditor fills the rest of
 * the window. Only the firmware row is refreshed: versionUpdated rewrites it on the UI thread, and
 * the handler is detached when the window closes so the unit stops holding the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    // window of a controller (D-NMC1, D-NLC1 ...): status, firmware update, and presets for the R models
    public class ControlProperties : Window
    {
        public RemoteUnit _r;
        private infoLabel firmware;

        public ControlProperties(RemoteUnit r)
        {
            this._r = r;
            this.Width = 700;
            this.Height = 600;

            StackPanel rows = new StackPanel();
            rows.Children.Add(new infoLabel("ctlName", "Name", r.userSuppliedName, ""));
            rows.Children.Add(new infoLabel("ctlModel", "Model", r.model, ""));
            this.firmware = new infoLabel("ctlFirmware", "Firmware Version", r.version, "");
            rows.Children.Add(this.firmware);
            rows.Children.Add(new infoLabel("ctlIpAddr", "IP Address", r.ip, ""));
            rows.Children.Add(new infoLabel("ctlMac", "MAC Addr", r.mac, ""));

            ControlUpdate update = new ControlUpdate();
            update._r = r;

            DockPanel dp = new DockPanel();
            DockPanel.SetDock(rows, Dock.Top);
            DockPanel.SetDock(update, Dock.Top);
            dp.Children.Add(rows);
            dp.Children.Add(update);
            // For these two models the update panel gets a fixed height of 220, and the editor,
            // added last, fills the rest of the DockPanel. Otherwise the update panel is the last
            // child and fills the window itself.
            if (r.model == "D-NMC1R" || r.model == "D-NLC1R")
            {
                update.Height = 220;
                ScrollViewer sv = new ScrollViewer();
                sv.Content = new nxc1rPresetEditor(r);
                dp.Children.Add(sv);
            }
            this.Content = dp;

            this._r.versionUpdated += this.updateVersion;
            this.Closed += ((object s, EventArgs e) =>
            {
                this._r.versionUpdated -= this.updateVersion;
            });
        }

        private void updateVersion(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // rData is the value half of the infoLabel row, so only the shown text changes.
                this.firmware.rData.Content = this._r.version;
            }));
        }
    }
}
