/*
 * Opens a read-only, monospaced, scrolling text window that appends each line the unit raises
 * through trafficUpdated and keeps the newest line in view. The handler is removed when the window
 * closes, so the unit no longer holds the window or calls into it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfApp3
{
    // each command sent to the unit and each reply from it, one line each
    public class CommInspector : Window
    {
        public RemoteUnit _r;
        private TextBox trace = new TextBox();

        public CommInspector(RemoteUnit r)
        {
            this._r = r;
            this.Width = 700;
            this.Height = 500;
            this.trace.IsReadOnly = true;
            this.trace.FontFamily = new FontFamily("Consolas");
            this.trace.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.trace.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.Content = this.trace;

            this._r.trafficUpdated += this.addLine;
            this.Closed += ((object s, EventArgs e) =>
            {
                this._r.trafficUpdated -= this.addLine;
            });
        }

        private void addLine(object sender, string line)
        {
            // The event may come from a non-UI thread, so the append is queued on the window's
            // dispatcher.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.trace.AppendText(line + Environment.NewLine);
                this.trace.ScrollToEnd();
            }));
        }
    }
}
