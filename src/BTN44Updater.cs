namespace WpfApp3
{
    // the firmware-update panel of the fwupdate tab
    public class BTN44Updater : ControlUpdate
    {
        public BTN44Updater(RemoteUnit r)
        {
            this._r = r;
        }
    }

    public class BTN44Updater_2 : ControlUpdate
    {
        public BTN44Updater_2(RemoteUnit r)
        {
            this._r = r;
        }
    }
}
