/*
 * A button that only displays a boolean: setting state stores it and changes the text to "ON" or
 * "OFF", starting at OFF.
 */
using System.Windows.Controls;

namespace WpfApp3
{
    public class ToggleSwitch : Button
    {
        private bool _state;

        public ToggleSwitch()
        {
            this.MinWidth = 50;
            this.state = false;
        }

        public bool state
        {
            get
            {
                return this._state;
            }
            set
            {
                this._state = value;
                this.Content = value ? "ON" : "OFF";
            }
        }
    }
}
