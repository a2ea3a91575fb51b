/*
 * A clickable tile for one remote unit. Its handlers find that unit by comparing the tile's name
 * text, case-insensitively, with each unit's shown name in the main window's units collection.
 * OnLoad stores the matching unit in _r, sets the background and the error and ok widgets from the
 * timeout flag, and loads a picture by model. The click handlers pick a properties window type
 * from the unit's flags, then bring forward an open window with the same Name or create a new one.
 * DeleteUnit removes the tile and the unit entry and then refreshes the main window's lists. In
 * this file only OnLoad sets _r, so DeleteUnit relies on OnLoad having found a match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfApp1;
using ELRIVELDanteConsole;
using System.Net.NetworkInformation;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for UnitDisplayPanel.xaml
    /// </summary>
    public partial class UnitDisplayPanel : System.Windows.Controls.UserControl
    {

        public const UInt64 UNITFLAG_TIMEOUT1 = 0x0200;
        /// <summary>
        /// Bit that OnLoad tests with checkUnitFlag to show the tile in its error state.
        /// </summary>
        public const UInt64 UNITFLAG_TIMEOUT2 = 0x0400;


        public string Capabilities;
        public MainWindow _m;
       
        public RemoteUnit _r;


        public string uName
        {
            get { return unitName.Text; }
            set { unitName.Text = value; }
        }
        public string Model { get; set; }

        public int _channelsout = 2;
        public int _channelsin = 2;


        

        public UnitDisplayPanel()
        {
            InitializeComponent();
            this.Cursor = System.Windows.Input.Cursors.Hand;

            // The first open MainWindow, or null if none is open. Every handler here reaches the
            // units and DU through it.
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            this.Name = "ddddd";
        }

        public UnitDisplayPanel(RemoteUnit rn)
        {
            InitializeComponent();
            this.Cursor = System.Windows.Input.Cursors.Hand;
            string _model_str_l = "";
            _m = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

            // With a null unit the tile keeps its default image.
            if (rn == null) return;
            _model_str_l = rn.model.ToLower();

            Image i = this.myImage;
            try
            {
                // The image resource name is the model in lower case, so model "RU-NMP44" loads
                // "ru-nmp44.png". If loading throws, the generic logo is used instead.
                i.Source = new BitmapImage(new Uri("pack://application:,,,/" + _model_str_l + ".png"));
            }
            catch (Exception ex)
            {
                i.Source = new BitmapImage(new Uri("pack://application:,,,/Shortcut Logo.png"));
            }

        }


        private void OpenDeviceConfig(object sender, RoutedEventArgs e)
        {
            int _typeImWindow = 99;

            e.Handled = true;
            RemoteUnit _remunit = new RemoteUnit();

            string _unitName = "";
            bool _found_window = true;
            foreach (KeyValuePair<string, RemoteUnit> r in this._m.units)
            {
                // This also writes back into the unit, turning a null userSuppliedName into an
                // empty string.
                if (string.IsNullOrEmpty(r.Value.userSuppliedName)) r.Value.userSuppliedName = "";
                string _shownName = r.Value.userSuppliedName;
                // With no user name, the shown name is the key with '_' changed to '-'. Key
                // "RU_NMP44_1" therefore matches tile text "ru-nmp44-1".
                if (_shownName == "") _shownName = r.Value.key.Replace('_', '-');
                if (this.unitName.Text.ToUpper() == _shownName.ToUpper())
                {
                    // The three checks run in order and a later match overwrites an earlier one. A
                    // unit with radio basics and Dante controls but no audio levels ends at type
                    // 2. A unit with none of the three flags stays at 99 and opens nothing.
                    if (_m.DU.checkUnitFlag(r.Value, MainWindow.UNITFLAG_RUTRADIOBASICS))
                    {
                        _typeImWindow = 0;
                        _unitName = r.Key;
                        _remunit = r.Value;
                    }
                    if (_m.DU.checkUnitFlag(r.Value, MainWindow.UNITFLAG_AUDIO_LEVELS) && !_m.DU.checkUnitFlag(r.Value, MainWindow.UNITFLAG_RUTRADIOBASICS))
                    {
                        _typeImWindow = 1;
                        _unitName = r.Key;
                        _remunit = r.Value;
                    }
                    if (_m.DU.checkUnitFlag(r.Value, MainWindow.UNITFLAG_DANTECTRLS) && !_m.DU.checkUnitFlag(r.Value, MainWindow.UNITFLAG_AUDIO_LEVELS))
                    {
                        _typeImWindow = 2;
                        _unitName = r.Key;
                        _remunit = r.Value;
                    }


                    // An open window whose Name equals the unit key is reused instead of creating
                    // a second one.
                    foreach (Window x in System.Windows.Application.Current.Windows)
                    {
                        if (x.Name == _unitName)
                        {
                            _found_window = false;
                            x.Show();
                            x.Activate();
                            x.BringIntoView();
                        }
                    }

                }


            }
            // True means no existing window was found, so a new one is created. Its Name is set to
            // the unit key so the next click finds it.
            if (_found_window == true)
            {
                switch (_typeImWindow)
                {
                    case 0:
                        ControlProperties panel1 = new ControlProperties(_remunit);
                        panel1.Name = _unitName;
                        panel1.Title = _unitName;
                        panel1.Show();
                        break;
                    case 1:
                        RNAudioProperties panel2 = new RNAudioProperties(_remunit);
                        panel2.Name = _unitName;
                        panel2.Title = _unitName;
                        panel2.Show();

                        break;
                    case 2:

                        DanteAudioProperties panel3 = new DanteAudioProperties(_remunit);
                        panel3.Name = _unitName;
                        panel3.Title = _unitName;
                        panel3.Show();

                        break;
                    default:
                        break;
                }
            }


        }
        private void DeleteUnit(object sender, RoutedEventArgs e)
        {
            // The tile is taken off the panel through its dispatcher, so the removal runs after
            // this handler returns.
            this._m.viewRNUnits.Dispatcher.BeginInvoke((Action)(() => {
                this._m.viewRNUnits.Children.Remove(this);
            }));

            // OrderBy reads all entries before the first one is returned, so removing an entry
            // inside the loop does not disturb the enumeration.
            foreach (KeyValuePair<string, RemoteUnit> cc in this._m.units.OrderBy(cc => cc.Key))
            {
                if (cc.Key == this._r.key)
                {
                    // The three display lists are refreshed only when the entry was actually
                    // removed.
                    if (this._m.units.TryRemove(cc.Key, out RemoteUnit ru))
                    {
                        this._m.updateDisplay_Controls(null);
                        this._m.updateDisplay_Controllable(null);
                        this._m.updateDisplay_Dante(null);

                    }
                }
            }



        }
        private void OnLoad(object sender, System.Windows.RoutedEventArgs e)
        {
            RemoteUnit _rr = new RemoteUnit();
            // Each unit whose shown name matches overwrites _r, so the last match wins.
            foreach (KeyValuePair<string, RemoteUnit> r in this._m.units)
            {
                string x = r.Value.userSuppliedName;
                if (string.IsNullOrEmpty(r.Value.userSuppliedName)) x = r.Value.key.Replace('_', '-');
                if (this.unitName.Text.ToUpper() == x.ToUpper())
                {
                    _r = r.Value;
                    // A unit with the second timeout bit turns the tile red and shows the error
                    // widget instead of the ok widget.
                    if (_m.DU.checkUnitFlag(r.Value, UNITFLAG_TIMEOUT2))
                    {
                        this.Background = new SolidColorBrush(System.Windows.Media.Colors.PaleVioletRed);
                        this.errWidget.Visibility = Visibility.Visible;
                        this.okWidget.Visibility = Visibility.Hidden;


                    }
                    else
                    {
                        // Otherwise the tile takes the Grey2 application colour and the error
                        // widget is hidden. The ok widget keeps whatever visibility it had.
                        this.Background = new SolidColorBrush((System.Windows.Media.Color)Application.Current.Resources["Grey2"]);
                        this.errWidget.Visibility = Visibility.Hidden;
                    }

                }

            }
            // If the model text is empty the name "ff" is tried, which falls back to the logo if
            // that resource cannot be loaded.
            string _model_str_l = "ff";
            if (!string.IsNullOrEmpty(unitModel.Text)) _model_str_l = unitModel.Text.ToLower();
            Image i = this.myImage;
            try
            {
                i.Source = new BitmapImage(new Uri("pack://application:,,,/" + _model_str_l + ".png"));
            }
            catch (Exception ex)
            {
                i.Source = new BitmapImage(new Uri("pack://application:,,,/Shortcut Logo.png"));
            }

        }
        private void OpenDeviceConfig(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int _typeImWindow = 99;
            // A right click returns without setting Handled, so the event can still reach other
            // handlers.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Right)
            {
                return;
            }
            e.Handled = true;
            RemoteUnit _remunit = new RemoteUnit();
            string _unitName = "";
            bool _found_window = true;
            foreach (KeyValuePair<string, RemoteUnit> r in this._m.units)
            {
                if (string.IsNullOrEmpty(r.Value.userSuppliedName)) r.Value.userSuppliedName = "";
                string _shownName = r.Value.userSuppliedName;
                if (_shownName == "") _shownName = r.Value.key.Replace('_', '-');
                if (this.unitName.Text.ToUpper() == _shownName.ToUpper())
                {
                    if (_m.DU.checkUnitFlag(r.Value, MainWindow.UNITFLAG_RUTRADIOBASICS))
                    {
                        _typeImWindow = 0;
                        // The window Name gets a leading '_' and has '-' changed to '_', because a
                        // WPF element Name must be a valid identifier. Key "RU-NMP44-1" becomes
                        // "_RU_NMP44_1".
                        _unitName = "_" + r.Key.Replace("-", "_");
                        _remunit = r.Value;
                    }
                    if (_m.DU.checkUnitFlag(r.Value, MainWindow.UNITFLAG_AUDIO_LEVELS) && !_m.DU.checkUnitFlag(r.Value, MainWindow.UNITFLAG_RUTRADIOBASICS))
                    {
                        _typeImWindow = 1;
                        _unitName = "_" + r.Key.Replace("-", "_");
                        _remunit = r.Value;
                    }
                    if (_m.DU.checkUnitFlag(r.Value, MainWindow.UNITFLAG_DANTECTRLS) && !_m.DU.checkUnitFlag(r.Value, MainWindow.UNITFLAG_AUDIO_LEVELS))
                    {
                        _typeImWindow = 2;
                        _unitName = "_" + r.Key.Replace("-", "_");
                        _remunit = r.Value;
                    }


                    foreach (Window x in System.Windows.Application.Current.Windows)
                    {
                        if (x.Name == _unitName)
                        {
                            _found_window = false;
                            x.Show();
                            x.Activate();
                            x.BringIntoView();
                            // A minimized window is set back to Normal so that bringing it forward
                            // actually shows it.
                            if (x.WindowState == WindowState.Minimized)
                            {
                                x.WindowState = WindowState.Normal;
                            }
                        }
                    }

                }


            }
            if (_found_window == true)
            {
                // Spaces are also changed to '_' before the name becomes the new window's Name and
                // Title.
                _unitName = _unitName.Replace(" ", "_");
                switch (_typeImWindow)
                {
                    case 0:
                        ControlProperties panel1 = new ControlProperties(_remunit);
                        panel1.Name = _unitName;
                        panel1.Title = _unitName;
                        panel1.Show();
                        break;
                    case 1:
                        RNAudioProperties panel2 = new RNAudioProperties(_remunit);
                        panel2.Name = _unitName;
                        panel2.Title = _unitName;
                        panel2.Show();

                        break;
                    case 2:

                        DanteAudioProperties panel3 = new DanteAudioProperties(_remunit);
                        panel3.Name = _unitName;
                        panel3.Title = _unitName;
                        panel3.Show();

                        break;
                    default:
                        break;
                }
            }


        }

    }
}
