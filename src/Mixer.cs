/*
 * Shows a unit's _mix values as a read-only grid of labels: a header row of inputs, a header
 * column of outputs, and one cell for each output and input pair. The constructor draws the
 * current values and hooks mixerLevelsUpdated to redraw them on the UI thread until the control is
 * unloaded. It then hands one "QML" query per output row to add2Q.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WpfApp3
{
    // RU-NMP44 mixer: the _mix levels, one row per output, one column per input (read-only)
    public class Mixer : UserControl
    {
        public RemoteUnit _r;
        private Grid grid = new Grid();

        public Mixer(RemoteUnit r)
        {
            this._r = r;
            this.Content = this.grid;
            this.showLevels();

            this._r.mixerLevelsUpdated += this.updateMixer;
            this.Unloaded += ((object s, RoutedEventArgs e) =>
            {
                this._r.mixerLevelsUpdated -= this.updateMixer;
            });

            // One query per output: with 4 outputs the strings are "QML0" to "QML3".
            for (int row = 0; row < this._r.outChans; row++)
            {
                this._r._m.cmdQ.add2Q(this._r, "QML" + row.ToString(), 8, 80);
            }
        }

        private void showLevels()
        {
            // Each redraw clears all cells and definitions and rebuilds them from outChans and
            // inChans, so a change in channel counts is picked up as well.
            this.grid.Children.Clear();
            this.grid.RowDefinitions.Clear();
            this.grid.ColumnDefinitions.Clear();
            // The extra row and column hold the headers, so 4 outputs by 4 inputs make a 5 by 5
            // grid whose cell (0,0) stays empty.
            for (int row = 0; row <= this._r.outChans; row++)
            {
                this.grid.RowDefinitions.Add(new RowDefinition());
            }
            for (int col = 0; col <= this._r.inChans; col++)
            {
                this.grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            for (int col = 0; col < this._r.inChans; col++)
            {
                this.cell(0, col + 1, "In " + (col + 1).ToString());
            }
            for (int row = 0; row < this._r.outChans; row++)
            {
                this.cell(row + 1, 0, "Out " + (row + 1).ToString());
                for (int col = 0; col < this._r.inChans; col++)
                {
                    this.cell(row + 1, col + 1, this._r._mix[row, col].ToString());
                }
            }
        }

        private void cell(int row, int col, string text)
        {
            Label l = new Label();
            l.Content = text;
            l.MinWidth = 50;
            Grid.SetRow(l, row);
            Grid.SetColumn(l, col);
            this.grid.Children.Add(l);
        }

        private void updateMixer(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.showLevels();
            }));
        }
    }
}
