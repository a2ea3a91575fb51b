/*
 * Builds and runs a properties window for one networked audio unit. The constructor reads the
 * unit's model and uses the string tables to decide which menu tabs and controls to show. It fills
 * those controls from the RemoteUnit's cached fields and subscribes to the unit's update events.
 * Controls come from two paths: table-driven widgets that queue SetVar/GetVar text commands
 * through the main window's command queue, and property records parsed from a binary reply that
 * write back through propertydefs.save_to_unit. Incoming events are marshalled onto the window's
 * dispatcher, and the shared fireEvent flag is cleared while the code itself sets control values
 * so change handlers do not send those values back. doClosing removes the event subscriptions that
 * the constructor and loaders added.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using WpfApp1;
using System.Threading;
using Microsoft.Web.WebView2.Core;
using System.Net;

namespace WpfApp3
{
    /// <summary>
    /// Interaction logic for RNAudioProperties.xaml
    /// </summary>
    public partial class RNAudioProperties : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Records for the binary property protocol, filled in the constructor: model, property id,
        /// widget kind, label, target panel and format. prop_id_to_control looks ids up here;
        /// entries whose model is "default" serve any model that has no entry of its own for that
        /// id.
        /// </summary>
        public List<propertydefs> properties_v2;
        /// <summary>
        /// The unit this window shows. The constructor first fills it from the main window's unit
        /// table and then overwrites it with the constructor argument; every command and event in
        /// this class goes through it.
        /// </summary>
        public RemoteUnit _r;
        /// <summary>
        /// Main window found among the application's open windows; supplies the command queue,
        /// factory mode flag and helper objects used throughout. ResetDashboardButtons looks it up
        /// again.
        /// </summary>
        private MainWindow _m;
        /// <summary>
        /// Firmware file chosen by FactoryProgram; empty when the dialog was cancelled.
        /// </summary>
        public string strFileName;
        public const uint BOOT_SECTOR_BEGIN = 0x9FC00000;
        public const uint APPLICATION_START = 0x9D000000;
        /// <summary>
        /// Every infoLabel built by the create methods, in creation order. ctlSetvalue scans this
        /// list to route incoming values, so a control that is not added here never receives
        /// updates.
        /// </summary>
        private List<infoLabel> my_controls = new List<infoLabel>();
        private EventHandler varHandler;   // kept so that doClosing can take it off the unit again


        /// <summary>
        /// Per model, a tilde-separated list of menu button tags, each also naming a DockPanel in
        /// tabPanel. initMenu shows the matching buttons and modelHasTab checks the list; the first
        /// row whose model matches is used, and a model with no row gets no menu entries and no
        /// input or routing panels.
        /// </summary>
        public string[][] settings = new string[][]
        {
            new string[] { "RU-NMP44", "status~output~ncx4mixer~ncx4vad~ncx4presets~dante" },
            new string[] { "DD-RN31", "status~output~input~routing~dante" },
            new string[] { "DD-RN40", "status~output~input~dante" },
            new string[] { "DD-RN42", "status~output~input~dante~fwupdate" },
            new string[] { "D-RN22", "status~output~input~bluetoothSettings~dante~fwupdate"},
            new string[] { "D-RN2ML", "status~output~bluetoothSettings~input~dante~fwupdate" },
            new string[] { "D-RN02", "status~output~bluetoothSettings~dante~fwupdate" },
            new string[] { "D-NVC2", "status~config~output~v2Settings~dante~fwupdate" },
            new string[] { "D-RN12", "status~output~input~bluetoothSettings~dante~fwupdate" },
            new string[] { "DEP-RU-NL4", "status~output~dante" },
            new string[] { "RUMLB4", "status~output~dante" },
            new string[] { "RU-MLB4", "status~output~dante" },
            new string[] { "D-BTN44", "status~bluetooth~bluetoothSettings~dante~fwupdate"},
            new string[] { "D-BTN21", "status~output~bluetooth~bluetoothSettings~dante~fwupdate" },
            new string[] { "EU-BTN21", "status~output~bluetooth~bluetoothSettings~dante~fwupdate" },
            new string[] { "EU-RN20", "status~input~bluetoothSettings~dante~fwupdate" },
            new string[] { "EU-RN02", "status~output~bluetoothSettings~dante~fwupdate" },
            new string[] { "RU-NFD", "status~output~dante" },
            new string[] { "BOOT", "status~fwupdate" }
        };

        /// <summary>
        /// Per model, the tilde-separated control keys to build through objectTable. loadControls
        /// takes the first matching row; models without a row, such as BOOT or RU-NFD, get no
        /// table-driven controls. The order here is the order the controls are stacked in their
        /// panel.
        /// </summary>
        public string[][] properties = new string[][]
        {
            new string[] {"D-BTN44", 
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1" },

            new string[] {"D-BTN21",         
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1~" +
                "ctlLinkback1~" +
                "ctlBTN21ChannelSum1~ctlBTN21BtnDisable1~" +
                "ctlLedDimLevel1~" +
                "ctlLedDimTimeout1~" +
                "ctlBTPairTimeout1~" +
                "ctlBTCustomName1" },

            new string[] {"EU-BTN21",         
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1~" +
                "ctlLinkback1~" +
                "ctlBTN21ChannelSum1~ctlBTN21BtnDisable1~" +
                "ctlLedDimLevel1~" +
                "ctlLedDimTimeout1~" +
                "ctlBTPairTimeout1~" +
                "ctlBTCustomName1" },

            new string[] {"EU-RN20",
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1~" +
                "ctlLedDimLevel1~" +
                "ctlLedDimTimeout1"},

            new string[] {"EU-RN02",
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1~" +
                "ctlLedDimLevel1~" +
                "ctlLedDimTimeout1"},

            new string[] {"D-NVC2", 
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1" },

            new string[] {"D-RN02",         
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1~" +
                "ctlLedDimLevel1~ctlLedDimTimeout1"
                },

            new string[] {"D-RN12",         
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1~" +
                "ctlLedDimLevel1~ctlLedDimTimeout1"
                },

            new string[] {"D-RN22",         
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1~" +
                "ctlLedDimLevel1~ctlLedDimTimeout1"
                },

            new string[] {"D-RN2ML",        
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1~" +
                "ctlLedDimLevel1~ctlLedDimTimeout1"
                },
          
            new string[] {"DD-RN31",
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1"},

            new string[] {"DD-RN40",
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1"},

            new string[] {"DD-RN42",
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1"},

            new string[] {"RU-NMP44",
                "ctlRNDanteName1~ctlDevModel1~ctlRNFirmware1~ctlDevIpAddr1~ctlDevMac1~" +
                "ctlDanteFW1~ctlDanteHW1~ctlDanteBoot1"}
        };

        /// <summary>
        /// Maps a control key to a tilde-separated record: target panel, variable name on the unit,
        /// widget kind, label text, and a fifth field. For combos the fifth field lists choices as
        /// [Text+Value] separated by '/'; for text widgets it is the display format, where U8 means
        /// hex from the unit is shown in decimal. createControl queues a GetVar for the variable
        /// whenever that field is present and not "0", which is why the status rows carry "0".
        /// </summary>
        public string[][] objectTable = new string[][]
        {
            // ctlLinkback1
            new string[] { "ctlLinkback1", "bluetoothSettings~linkback~infoLabelToggle~Link Back~1" },
            // ctlLedDimLevel1
            new string[] { "ctlLedDimLevel1", "bluetoothSettings~ledDIM~txtSaveWidget~LED Dim Level~U8" },
            // ctlLedDimTimeout1
            new string[] { "ctlLedDimTimeout1", "bluetoothSettings~ledTO~txtSaveWidget~LED Dim Timeout~U8" },
            // ctlBTPairTimeout1
            new string[] { "ctlBTPairTimeout1", "bluetoothSettings~pairTO~txtSaveWidget~BT Pair Timeout~U8" },
            // ctlBTCustomName1
            new string[] { "ctlBTCustomName1", "bluetoothSettings~btName~txtSaveWidget~BT Custom Name~1" },
            // ctlBTN21ChannelSum1
            new string[] { "ctlBTN21ChannelSum1", "bluetoothSettings~btSum~infoLabelToggle~Channel Summing~1" },
            new string[] { "ctlBTN21ChannelSum2", "bluetoothSettings~btSum~infoLabelToggle~Channel Summing~1" },
            // ctlBTN21BtnDisable1
            new string[] { "ctlBTN21BtnDisable1", "bluetoothSettings~btPairDisable~infoLabelToggle~Disable Button~1" },
            // ctlnxcColorTheme1
            new string[] { "ctlnxcColorTheme1", "bluetoothSettings~dispTheme~" +
                                                "infoLabelCombo~LCD Color Theme~[Green+00]/[Grey+01]/[Yellow+02]/[Red+03]/[Blue+04]" },
            // ctlncxName1
            new string[] { "ctlncxName1", "bluetoothSettings~ncxName~txtSaveWidget~Name"},
            // ctlnxcDispTO1
            new string[] { "ctlnxcDispTO1", "bluetoothSettings~dispTO~txtSaveWidget~Display Timeout~U8"},
            // ctlnxcMenuTO1
            new string[] { "ctlnxcMenuTO1", "bluetoothSettings~menuTO~txtSaveWidget~Menu Timeout~U8"},
            // ctlnxcLCDMode1
            new string[] { "ctlnxcLCDMode1", "bluetoothSettings~dispModeDflt~" +
                                                "infoLabelCombo~LCD Mode Default~[Menu+0]/[Volume+1]/[BlueTooth+2]/[Presets+3]" },
            // ctlnxcLockModeVol1
            new string[] { "ctlnxcLockModeVol1", "bluetoothSettings~btVolLockEn~infoLabelToggle~Volume Lock Mode Enable" },
            // ctlnxcLockModeZone1
            new string[] { "ctlnxcLockModeZone1", "bluetoothSettings~btZoneLockEn~infoLabelToggle~Zone Select Lock Mode Enable" },
            // ctlnxcLockModeBT1
            new string[] { "ctlnxcLockModeBT1", "bluetoothSettings~btBTLockEn~infoLabelToggle~BT Lock Mode Enable" },
            // ctlnxcLockModePre1
            new string[] { "ctlnxcLockModePre1", "bluetoothSettings~btPreLockEn~infoLabelToggle~Preset Lock Mode Enable" },
            // ctlnxcDisableLP1
            new string[] { "ctlnxcDisableLP1", "bluetoothSettings~disableLP~infoLabelToggle~Long-Press Disable" },
            // ctlnxcEncAccel
            new string[] { "ctlnxcEncAccel", "bluetoothSettings~encAccel~" +
                                            "infoLabelCombo~Encoder Acceleration~[Slow+02]/[Medium+03]/[Fast+04]" },
            // ctlNxC1RPin1
            new string[] { "ctlNxC1RPin1", "bluetoothSettings~lockCode~txtSaveWidget~Lock Code" },
            // ctlRNDanteName1
            new string[] { "ctlRNDanteName1", "status~dante_custom_name~infoLabel~Name~0"},
            // ctlDevModel1
            new string[] { "ctlDevModel1", "status~dev_model_name~infoLabel~Model~0"},
            // ctlRNFirmware1
            new string[] { "ctlRNFirmware1", "status~rn_fw_ver~infoLabel~ELRIVEL FW ver~0"},
            // ctlDevIpAddr1
            new string[] { "ctlDevIpAddr1", "status~dev_ip_addr~infoLabel~IP Address~0"},
            // ctlDanteModel1
            new string[] { "ctlDanteModel1", "status~dante_model~infoLabel~Dante Model~0"},
            // ctlDanteFW1
            new string[] { "ctlDanteFW1", "status~dante_fw~infoLabel~Dante FW Ver~0"},
            // ctlDanteHW1
            new string[] { "ctlDanteHW1", "status~dante_hw~infoLabel~Dante HW Ver~0"},
            // ctlDanteBoot1
            new string[] { "ctlDanteBoot1", "status~dante_boot~infoLabel~Dante Boot Ver~0"},
            // ctlDevMac1
            new string[] { "ctlDevMac1", "status~dev_mac~infoLabel~MAC Addr~0"},
        };
        public DanteUtilities.danteUtils DU = new DanteUtilities.danteUtils();
        public string bt_name = "Bluetooth";
        byte[] VirtualFlash = new byte[5 * 1024 * 1024];

        /// <summary>
        /// Builds the window for unit r. Order matters: table-driven controls are created before
        /// the status values are pushed through ctlSetvalue, because ctlSetvalue only updates
        /// controls already in my_controls. Event handlers are attached before the binary property
        /// list is requested.
        /// </summary>
        public RNAudioProperties(RemoteUnit r)
        {
            this.InitializeComponent();
            // Any open MainWindow; FirstOrDefault gives null when none is open.
            MainWindow mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            this._m = mainWindow;
            // Keys in the main window's unit table use underscores where host names use hyphens,
            // so a host name "abc-12" is looked up as "abc_12".
            string searchableName = r.hostName.Replace('-', '_');

            // The binary property table. prop_id_to_control returns the first entry matching both
            // model and id, so for D-NVC2 id 0x0103 resolves to Display Theme, and id 0x0102
            // resolves to the D-NVC2 Display Timeout entry rather than the default one. Format
            // strings follow objectTable: [Text+Value] lists for combos, and U8, U32 or ASCII for
            // text widgets and labels.
            properties_v2 = new List<propertydefs>
            {
                new propertydefs("D-NVC2", 0x0103, "infoLabelCombo", "Display Theme", "v2Settings", "[Green+0]/[Grey+1]/[Yellow+2]/[Red+3]/[Blue+4]"),
                new propertydefs("D-NVC2", 0x0200, "txtSaveWidget", "Long Press Timeout", "v2Settings", "U8"),
                new propertydefs("D-NVC2", 0x0201, "infoLabelToggle", "Long Press disable", "v2Settings", ""),
                new propertydefs("D-NVC2", 0x0103, "infoLabelCombo", "Display Default", "v2Settings", ""),
                new propertydefs("D-NVC2", 0x0310, "none", "Selected config", "v2Settings", ""),
                new propertydefs("D-NVC2", 0x0210, "infoLabelCombo", "Enc Accel", "v2Settings", "[Slow+2]/[Medium+3]/[Fast+4]"),
                new propertydefs("default", 0x0102, "txtSaveWidget", "Display Timeout(d)", "v2Settings", "U8"),
                new propertydefs("D-NVC2", 0x0102, "txtSaveWidget", "Display Timeout", "v2Settings", "U8"),
                new propertydefs("D-NVC2", 0x0105, "txtSaveWidget", "Menu Timeout", "v2Settings", "U8"),
                new propertydefs("D-NVC2", 0x0300, "infoLabelToggle", "Volume Lock Enable", "v2Settings", ""),
                new propertydefs("D-NVC2", 0x0301, "infoLabelToggle", "Config Select Enable", "v2Settings", ""),
                new propertydefs("D-NVC2", 0x0302, "txtSaveWidget", "Lock Code", "v2Settings", "ASCII"),
                new propertydefs("D-NVC2", 0x0506, "infoLabelToggle", "Sum Audio Channels", "v2Settings", "U8"),
                new propertydefs("D-NVC2", 0x02, "infoLabel", "Audio Sample Rate", "v2Settings", "U32"),
                new propertydefs("D-NVC2", 0x0400, "byte", "Audio Levels", "v2Settings", "")
            };

            // loadControls runs while _r still holds the entry found here and reads its model;
            // only after that call is _r replaced by the argument.
            mainWindow.units.TryGetValue(searchableName, out this._r);

            loadControls();
            this._r = r;


            // Seeds the status rows from the unit's cached fields. Each name matches the variable
            // field of an objectTable status record; a value whose row was not built for this
            // model is ignored.
            ctlSetvalue("dante_custom_name", _r.userSuppliedName);
            ctlSetvalue("dev_model_name", _r.model);
            ctlSetvalue("rn_fw_ver", _r.version);
            ctlSetvalue("dev_ip_addr", _r.ip);
            ctlSetvalue("dante_model", _r.dantemodel);
            ctlSetvalue("dante_fw", _r.dantefw);
            ctlSetvalue("dante_hw", _r.dantehw);
            ctlSetvalue("dante_boot", _r.danteboot);
            ctlSetvalue("dev_mac", _r.mac);

            // The factory-only buttons stay hidden unless the main window is in factory mode.
            if (mainWindow.factoryMode == true)
            {
                factory_printLabel.Visibility = Visibility.Visible;
                factory_program.Visibility = Visibility.Visible;
            }

            // q is the bit for channel i in outChansAvailable, shifted left once per channel; only
            // channels whose bit is set get an attenuator. Example: outChans 4 and
            // outChansAvailable 0b0101 give attenuators for channels 0 and 2.
            int q = 1;
            for (int i = 0; i < _r.outChans; i++)
            {
                if ((_r.outChansAvailable & q) == q)
                {
                    Attenuator a = new Attenuator(_r, i);
                    a.s1.Value = _r._l[i];
                    a.Width = 95;
                    // On these two models the strip names come from inNames, with channels 4 and 5
                    // relabelled as the two analog inputs; other models use outNames.
                    if (_r.model == "RU-NMP44" || _r.model == "D-BTN21")
                    {
                        a.channel.Text = _r.inNames[i];
                        if (i == 4)
                        {
                            a.channel.Text = "Analog 1";
                        }
                        if (i == 5)
                        {
                            a.channel.Text = "Analog 2";
                        }
                    }
                    else
                    {
                        a.channel.Text = _r.outNames[i];
                    }
                    LevelControls.Children.Add(a);
                }
                q <<= 1;
            }

            // The routing unit is added for every model. loadInputs and loadRoutes add their
            // panels only when the model's settings row lists input or routing.
            DanteRoutingUnit a2 = new DanteRoutingUnit(_r);
            danteRouter.Children.Add(a2);
            loadInputs();
            loadRoutes();

            // This model gets extra mixer, VAD, filter and preset panels, plus a batch of query
            // commands queued with the extra arguments 8 and 80.
            if (_r.model == "RU-NMP44")
            {
                an_out_header.Visibility = Visibility.Visible;
                ncx4vad a3 = new ncx4vad(_r);
                VADControls.Children.Add(a3);
                _m.cmdQ.add2Q(_r, "QL", 8, 80);
                _m.cmdQ.add2Q(_r, "QVPC", 8, 80);
                _m.cmdQ.add2Q(_r, "QVTH", 8, 80);
                _m.cmdQ.add2Q(_r, "QVMO", 8, 80);
                _m.cmdQ.add2Q(_r, "QVOO", 8, 80);
                _m.cmdQ.add2Q(_r, "QVRT", 8, 80);

                ncx4filters nf = new ncx4filters(_r);
                FilterControls.Children.Add(nf);

                Mixer m = new Mixer(_r);
                MixerControls.Children.Add(m);

                ncx4Presets nx = new ncx4Presets(_r);
                presetControls.Children.Add(nx);
            }

            // These models get a BTN44Updater in the fwupdate panel and route media updates to
            // updateMedia; D-NVC2 gets its own config panel and updater below.
            if (_r.model == "BOOT" || _r.model == "D-RN2ML" || _r.model == "D-BTN21" || _r.model == "EU-BTN21" 
                || _r.model == "D-BTN44" || _r.model == "D-RN12" ||
                _r.model == "D-RN02" || _r.model == "D-RN22" || _r.model == "DD-RN42")
            {
                BTN44Updater a4 = new BTN44Updater(_r);
                fwupdate.Children.Add(a4);
                _r.mediaUpdated += updateMedia;
            }

            if (_r.model == "D-NVC2")
            {
                nvc2ConfigSettings a4 = new nvc2ConfigSettings(_r);
                config.Children.Add(a4);

                BTN44Updater_2 bt2 = new BTN44Updater_2(_r);
                fwupdate.Children.Add(bt2);
                _r.mediaUpdated += updateMedia;
            }

            initMenu();
            // The handler is stored in varHandler so doClosing can remove this exact delegate. The
            // event arguments are cast to rn_v1_var_EventArgs for the variable name and value.
            // fireEvent is cleared around ctlSetvalue so that selection changes it causes in combo
            // boxes do not queue a SetVar back to the unit.
            _r.varUpdated += varHandler = ((object s, EventArgs ex) =>      // Delegate hanles the V variable from the RN
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    fireEvent = false;
                    ctlSetvalue(((rn_v1_var_EventArgs)ex).Var_Name, ((rn_v1_var_EventArgs)ex).Var_Val);
                    fireEvent = true;
                }));
            });
            // Subscribed before the request below goes out, so a reply that arrives at once still
            // reaches v2Handler.
            _r.rnV2Received += v2Handler;
            getDeviceConfigParams_v2();

            _r.versionUpdated += updateRNVersion;

            _r.levelsUpdated += updateLevels;
            _r.outAttensUpdated += updateOutAttens;
            // Named window controls that are shown only for this model.
            if (_r.model == "D-BTN44")
            {
                ctlLinkback1.Visibility = Visibility.Visible;
                ctlLedDimLevel1.Visibility = Visibility.Visible;
                ctlLedDimTimeout1.Visibility = Visibility.Visible;
                ctlBTPairTimeout1.Visibility = Visibility.Visible;
                ctlRebootRequired1.Visibility = Visibility.Visible;
                ctlPinPairToggle1.Visibility = Visibility.Visible;
                ctlPinCode1.Visibility = Visibility.Visible;
                ctlBTName1.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Marshals onto the dispatcher thread, where WPF controls may be touched. Only command
        /// 0x8104 is acted on, which is the 0x0104 request value sent by getDeviceConfigParams_v2
        /// with bit 15 set. Its message is turned into property controls with fireEvent cleared, so
        /// building them sends nothing back. Other commands are ignored.
        /// </summary>
        private void v2Handler(object s, rn_v2_EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                switch (e.V2_Command)
                {
                    case 0x8104:
                        fireEvent = false;
                        parse_v2_properties(e.Message, e.V2_Length);
                        fireEvent = true;
                        break;
                    default:
                        break;
                }
            }));
        }

        /// <summary>
        /// Sends one request frame with command 0x0104 and two zero bytes. The first _ptr bytes of
        /// the builder's raw buffer are copied into an exact-size packet. The listener object is
        /// created only for this send and is disposed right after it.
        /// </summary>
        void getDeviceConfigParams_v2()
        {
            WpfApp1.rn_v2_packet_builder rpb = new WpfApp1.rn_v2_packet_builder();
            rpb.build_header();
            byte[] cmd = { 0x00, 0x00 };
            rpb.add_cmd_frame(0x0104, cmd);

            byte[] packet_data = new byte[rpb._ptr];
            Array.Copy(rpb._raw_cmd, 0, packet_data, 0, rpb._ptr);
            using (ELRIVELDanteConsole.mdnsListener ml1 = new ELRIVELDanteConsole.mdnsListener(_r.ip, 18700, false, ""))
            {
                ml1.sendBytes(packet_data, _r.ip, 18700);
            }
        }

        /// <summary>
        /// The payload is a run of records, each a 16-bit property id, a 16-bit length and that
        /// many data bytes. Example: a record with id 0x0102 and length 1 spans five bytes, so the
        /// next record starts five bytes later. Parsing stops once four or fewer bytes of the
        /// stated length remain, when a record header would pass the array end, or when a record's
        /// data would.
        /// </summary>
        private void parse_v2_properties(byte[] message, UInt16 len)
        {
            int i = 0;
            UInt16 len1;
            UInt16 idx;
            if (message == null)
            {
                return;
            }
            // len - 4 is computed as int, so a stated length below 4 makes the bound negative and
            // nothing is parsed.
            while (i < (len - 4) && i + 4 <= message.Length)
            {
                idx = (UInt16)_m.DU.danteGet16bitInt(i, message);
                i += 2;
                len1 = (UInt16)_m.DU.danteGet16bitInt(i, message);
                i += 2;
                // A record whose data would run past the array ends parsing; the records before it
                // have already been turned into controls.
                if (i + len1 > message.Length)
                {
                    break;
                }
                // Ids with no table entry for this model or for "default" are skipped by their
                // length.
                propertydefs thisProp = prop_id_to_control(_r.model, idx);
                if (thisProp != null)
                {
                    // len is set before load_data and later bounds the ASCII save in
                    // createInfoLabelTxtsave_v2.
                    thisProp.len = len1;
                    thisProp.load_data(message, i);
                    createControl_v2(thisProp);
                    System.Console.WriteLine("Pro Id: {0:X2} type: {1} {2}", thisProp.prop_id, thisProp.render_control, thisProp.label);
                }
                i += len1;
            }
            System.Console.WriteLine("Hey");
        }

        /// <summary>
        /// Returns the first entry whose model and id both match. An entry with model "default" and
        /// the same id is used only when no model-specific one exists, and the last such default
        /// wins. Null means the id is unknown.
        /// </summary>
        private propertydefs prop_id_to_control(string _model, UInt16 _prop_id)
        {
            propertydefs default_prop = null;
            foreach (propertydefs p in properties_v2)
            {
                if (p.model == "default" && p.prop_id == _prop_id)
                {
                    default_prop = p;
                }
                if (p.model == _model && p.prop_id == _prop_id)
                {
                    return p;
                }
            }
            if (default_prop != null)
            {
                return default_prop;
            }
            return null;
        }

        /// <summary>
        /// Builds the table-driven controls for the current model. With no matching properties row,
        /// the empty string splits into one empty name, which createControl ignores, so nothing is
        /// built.
        /// </summary>
        private void loadControls()
        {
            string v_str = "";
            for (int i = 0; i < properties.Length; i++)
            {
                if (properties[i][0] == _r.model)
                {
                    v_str = properties[i][1];
                    break;
                }
            }
            createControls(v_str);
        }

        /// <summary>
        /// Control names are tilde-separated keys into objectTable, built in list order.
        /// </summary>
        private void createControls(string c)
        {
            string[] ctrlList = c.Split('~');

            foreach (string ctrlName in ctrlList)
            {
                createControl(ctrlName);
            }
        }

        /// <summary>
        /// Picks the v2 builder by widget kind. Other kinds, such as "none" and "byte" in
        /// properties_v2, produce no control.
        /// </summary>
        private void createControl_v2(propertydefs _ctl)
        {
            switch (_ctl.render_control)
            {
                case "infoLabelCombo":
                    createInfoLabelCombo_v2(_ctl);
                    break;
                case "infoLabelToggle":
                    createInfoLabelToggle_v2(_ctl);
                    break;
                case "txtSaveWidget":
                    createInfoLabelTxtsave_v2(_ctl);
                    break;
                case "infoLabel":
                    createInfoLabel_v2(_ctl);
                    break;
            }
        }

        /// <summary>
        /// Looks up the key's record and builds the widget it names into the record's panel. It
        /// then queues a GetVar for the variable when the fifth field is set and not "0". Example:
        /// ctlLinkback1 builds a toggle in bluetoothSettings and queues "GetVar(linkback)".
        /// </summary>
        private void createControl(string c)
        {
            string c_rec;
            string[] c_dat;

            if (String.IsNullOrEmpty(c))
            {
                return;
            }
            c_rec = controlName2Record(c);
            c_dat = c_rec.Split('~');

            if (!String.IsNullOrEmpty(c_rec))
            {
                switch (c_dat[2])
                {
                    case "infoLabelCombo":
                        createInfoLabelCombo(c, c_dat);
                        break;
                    case "infoLabelToggle":
                        createInfoLabelToggle(c, c_dat);
                        break;
                    case "txtSaveWidget":
                        createInfoLabelTxtsave(c, c_dat);
                        break;
                    case "infoLabel":
                        createInfoLabel(c, c_dat);
                        break;
                    default:
                        break;
                }
            }
            if (!String.IsNullOrEmpty(c_dat[4]))
            {
                if (c_dat[4] != "0")
                {
                    _m.cmdQ.add2Q(_r, "GetVar(" + c_dat[1] + ")", 8, 80);
                }
            }
        }

        /// <summary>
        /// Names carry the id in decimal: id 0x0103 gives PROP_259, VAL_259 and CTL_259. Each
        /// [Text+Value] item becomes a choice, and the one whose Value string equals _data[0] in
        /// decimal is preselected. With "[Slow+2]/[Medium+3]/[Fast+4]" and _data[0] = 3, Medium is
        /// selected.
        /// </summary>
        private void createInfoLabelCombo_v2(propertydefs _prop)
        {
            ComboBox cbx = new ComboBox();
            cbx.Name = "PROP_" + _prop.prop_id.ToString();
            cbx.Tag = "VAL_" + _prop.prop_id.ToString();
            cbx.SelectedValuePath = "Value";

            string[] valList = _prop.text_fmt.Split('/');
            for (int i = 0; i < valList.Length; i++)
            {
                valList[i] = valList[i].Replace("[", "").Replace("]", "");
                RuleEditor_2.r_ComboBoxItem rc = new RuleEditor_2.r_ComboBoxItem();
                rc.Text = valList[i].Split('+')[0];
                // Every item must contain a '+' part, or indexing the split result throws.
                rc.Value = valList[i].Split('+')[1];
                cbx.Items.Add(rc);
                if (rc.Value.ToString() == _prop._data[0].ToString())
                {
                    cbx.SelectedIndex = i;
                }
            }
            // When fireEvent is set, the chosen value is written into the first data byte and the
            // whole record is sent with save_to_unit. While fireEvent is false, selection changes
            // made during building or updating are not sent.
            cbx.SelectionChanged += ((object s, SelectionChangedEventArgs e) =>
            {
                if (fireEvent)
                {
                    if (cbx.SelectedValue != null)
                    {
                        // Convert.ToByte parses the item's string value, so values must fit 0 to
                        // 255.
                        byte v = Convert.ToByte(cbx.SelectedValue);
                        cbx.SelectedValuePath = "Value";
                        _prop._data[0] = v;
                    }
                    _prop.save_to_unit(_r);
                }
            });
            infoLabel i1 = new infoLabel("CTL_" + _prop.prop_id.ToString(), _prop.label, cbx, "gg");
            i1.dat = cbx;
            // The widget goes into the first StackPanel inside the first StackPanel of the panel
            // named by att_panel, the same place check_for_control searches. If a control for this
            // id is already there, the new one is discarded and the existing control is left
            // unchanged.
            StackPanel sp1 = name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault();
            if (check_for_control(sp1, "CTL_" + _prop.prop_id.ToString()) == 0)
            {
                sp1.Children.OfType<StackPanel>().FirstOrDefault().Children.Add(i1);
                my_controls.Add(i1);
            }

        }

        /// <summary>
        /// Returns 1 when an infoLabel whose Name equals _name is already in the inner panel, else
        /// 0. Callers use it so that a repeated 0x8104 reply does not add a second control for the
        /// same id.
        /// </summary>
        private int check_for_control(StackPanel _sp, string _name)
        {
            // the v2 controls are added to _sp's first StackPanel: look for them there
            foreach (var x in _sp.Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<infoLabel>())
            {
                if (x.Name == _name)
                {
                    return 1;
                }
            }
            return 0;
        }
        /// <summary>
        /// The switch starts on when the first data byte is nonzero. The click handler flips the
        /// state itself, stores 1 or 0 in that byte and sends the record; it does not check
        /// fireEvent.
        /// </summary>
        private void createInfoLabelToggle_v2(propertydefs _prop)
        {
            ToggleSwitch tgl = new ToggleSwitch();
            tgl.Name = "PROP_" + _prop.prop_id.ToString();
            tgl.Tag = "VAL_" + _prop.prop_id.ToString();
            if (_prop._data[0] == 0)
            {
                tgl.state = false;
            }
            else
            {
                tgl.state = true;
            }
            tgl.Click += ((object s, RoutedEventArgs e) =>
            {
                tgl.state = !tgl.state;
                if (tgl.state == true)
                {
                    _prop._data[0] = 1;
                }
                else
                {
                    _prop._data[0] = 0;
                }
                _prop.save_to_unit(_r);
            });
            infoLabel i1 = new infoLabel("CTL_" + _prop.prop_id.ToString(), _prop.label, tgl, "gg");
            i1._prop_def = _prop;
            i1.dat = tgl;
            StackPanel sp1 = name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault();
            if (check_for_control(sp1, "CTL_" + _prop.prop_id.ToString()) == 0)
            {
                sp1.Children.OfType<StackPanel>().FirstOrDefault().Children.Add(i1);
                my_controls.Add(i1);
            }
        }

        /// <summary>
        /// The display follows text_fmt: U8 shows the first byte in decimal, U32 is formatted from
        /// offset 0 by the main window's helper, and any other format shows all of _data as ASCII.
        /// </summary>
        private void createInfoLabelTxtsave_v2(propertydefs _prop)
        {
            txtSaveWidget tsw = new txtSaveWidget(_r);
            tsw.Name = "PROP_" + _prop.prop_id.ToString();
            tsw.txt.Tag = "VAL_" + _prop.prop_id.ToString();
            if (_prop.text_fmt == "U8")
            {
                tsw.txt.Text = _prop._data[0].ToString();
            }
            else if (_prop.text_fmt == "U32")
            {
                tsw.txt.Text = _m.DU.danteGet32toString(0, _prop._data);
            }
            else
            {
                tsw.txt.Text = Encoding.ASCII.GetString(_prop._data);
            }

            // On save, U8 text is parsed as a decimal byte, so text that is not a number or lies
            // outside 0 to 255 throws. ASCII text is padded with zero characters to len and
            // exactly len bytes are copied, so with len 4 "ab" becomes a, b, 0, 0 and "abcdef" is
            // cut to "abcd". For any other format _data is sent unchanged.
            tsw.saveMe.Click += ((object s, RoutedEventArgs e) =>
            {
                if (_prop.text_fmt == "U8")
                {
                    _prop._data[0] = Convert.ToByte(tsw.txt.Text);
                }
                else if (_prop.text_fmt == "ASCII")
                {
                    Array.Copy(Encoding.ASCII.GetBytes(tsw.txt.Text.PadRight(_prop.len, '\0')), 0, _prop._data, 0, _prop.len);
                }
                _prop.save_to_unit(_r);
            });

            infoLabel i1 = new infoLabel("CTL_" + _prop.prop_id.ToString(), _prop.label, tsw, "gg");
            i1._prop_def = _prop;
            i1.dat = tsw;
            StackPanel sp1 = name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault();
            if (check_for_control(sp1, "CTL_" + _prop.prop_id.ToString()) == 0)
            {
                sp1.Children.OfType<StackPanel>().FirstOrDefault().Children.Add(i1);
                my_controls.Add(i1);
            }
        }

        /// <summary>
        /// Read-only view of the property, formatted the same way as the text widget, with no
        /// handler attached.
        /// </summary>
        private void createInfoLabel_v2(propertydefs _prop)
        {
            Label tsw = new Label();
            tsw.Name = "PROP_" + _prop.prop_id.ToString();
            tsw.Tag = "VAL_" + _prop.prop_id.ToString();
            if (_prop.text_fmt == "U8")
            {
                tsw.Content = _prop._data[0].ToString();
            }
            else if (_prop.text_fmt == "U32")
            {
                tsw.Content = _m.DU.danteGet32toString(0, _prop._data);
            }
            else
            {
                tsw.Content = Encoding.ASCII.GetString(_prop._data);
            }

            infoLabel i1 = new infoLabel("CTL_" + _prop.prop_id.ToString(), _prop.label, tsw, "gg");
            i1._prop_def = _prop;
            i1.dat = tsw;
            StackPanel sp1 = name2TabPanel(_prop.att_panel).Children.OfType<StackPanel>().FirstOrDefault();
            if (check_for_control(sp1, "CTL_" + _prop.prop_id.ToString()) == 0)
            {
                sp1.Children.OfType<StackPanel>().FirstOrDefault().Children.Add(i1);
                my_controls.Add(i1);
            }
        }

        private void createInfoLabelByteArray_v2(propertydefs _prop)
        {
        }
        private void createInfoLabelPasswordSave_v2(propertydefs _prop)
        {
        }

        /// <summary>
        /// Table-driven combo: Name and Tag hold the unit variable, which ctlSetvalue matches
        /// against incoming names. Choices come from the [Text+Value] list. Picking one while
        /// fireEvent is set queues a SetVar, so choosing Volume on ctlnxcLCDMode1 queues
        /// "SetVar(dispModeDflt=1)".
        /// </summary>
        private void createInfoLabelCombo(string ctl_name, string[] c_dat)
        {
            ComboBox cbx = new ComboBox();
            cbx.Name = c_dat[1];
            cbx.Tag = c_dat[1];
            cbx.SelectedValuePath = "Value";

            string[] valList = c_dat[4].Split('/');
            for (int i = 0; i < valList.Length; i++)
            {
                valList[i] = valList[i].Replace("[", "").Replace("]", "");
                RuleEditor_2.r_ComboBoxItem rc = new RuleEditor_2.r_ComboBoxItem();
                rc.Text = valList[i].Split('+')[0];
                rc.Value = valList[i].Split('+')[1];
                cbx.Items.Add(rc);
            }
            cbx.SelectionChanged += ((object s, SelectionChangedEventArgs e) =>
            {
                if (fireEvent)
                {
                    if (cbx.SelectedValue != null)
                    {
                        cbx.SelectedValuePath = "Value";
                        _m.cmdQ.add2Q(_r, "SetVar(" + c_dat[1] + "=" + cbx.SelectedValue + ")", 8, 80);
                    }
                }
            });
            infoLabel i1 = new infoLabel(ctl_name, c_dat[3], cbx, "gg");
            i1.dat = cbx;
            // Records place the control in the first StackPanel of the first StackPanel of the
            // named panel, the same spot the v2 controls use.
            name2TabPanel(c_dat[0]).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(i1);
            my_controls.Add(i1);
        }

        /// <summary>
        /// The click handler flips the state itself and queues a SetVar with 1 or 0, such as
        /// "SetVar(btSum=1)". The initial state is set later by ctlSetvalue.
        /// </summary>
        private void createInfoLabelToggle(string ctl_name, string[] c_dat)
        {
            ToggleSwitch tgl = new ToggleSwitch();
            tgl.Name = c_dat[1];
            tgl.Tag = c_dat[1];
            tgl.Click += ((object s, RoutedEventArgs e) =>
            {
                tgl.state = !tgl.state;
                if (tgl.state == true)
                {
                    _m.cmdQ.add2Q(_r, "SetVar(" + c_dat[1] + "=1)", 8, 80);
                }
                else
                {
                    _m.cmdQ.add2Q(_r, "SetVar(" + c_dat[1] + "=0)", 8, 80);
                }
            });
            infoLabel i1 = new infoLabel(ctl_name, c_dat[3], tgl, "gg");
            i1.dat = tgl;
            name2TabPanel(c_dat[0]).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(i1);
            my_controls.Add(i1);
        }

        /// <summary>
        /// The Tag goes on the inner text box, where ctlSetvalue looks for it. The fifth field,
        /// when present, becomes dispFmt; with U8, incoming hex values are shown in decimal. Saving
        /// is done by the widget's own save_var.
        /// </summary>
        private void createInfoLabelTxtsave(string ctl_name, string[] c_dat)
        {
            txtSaveWidget tsw = new txtSaveWidget(_r);
            tsw.Name = c_dat[1];
            tsw.txt.Tag = c_dat[1];

            infoLabel i1 = new infoLabel(ctl_name, c_dat[3], tsw, "gg");
            i1.dat = tsw;
            if (c_dat.Length > 4)
            {
                i1.dispFmt = c_dat[4];
            }
            tsw.saveMe.Click += tsw.save_var;
            name2TabPanel(c_dat[0]).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(i1);
            my_controls.Add(i1);
        }

        /// <summary>
        /// Plain label for read-only values such as the status rows; ctlSetvalue sets its content
        /// verbatim.
        /// </summary>
        private void createInfoLabel(string ctl_name, string[] c_dat)
        {
            Label l = new Label();
            l.Name = c_dat[1];
            l.Tag = c_dat[1];

            infoLabel i1 = new infoLabel(ctl_name, c_dat[3], l, "gg");
            i1.dat = l;
            name2TabPanel(c_dat[0]).Children.OfType<StackPanel>().FirstOrDefault().Children.OfType<StackPanel>().FirstOrDefault().Children.Add(i1);
            my_controls.Add(i1);
        }

        /// <summary>
        /// Finds the tab DockPanel whose Name equals p, or returns null. Every child of tabPanel is
        /// treated as a DockPanel.
        /// </summary>
        private DockPanel name2TabPanel(string p)
        {
            foreach (DockPanel dp in tabPanel.Children)
            {
                if (dp.Name == p)
                {
                    return dp;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear lookup of a control key in objectTable; returns the record string, or an empty
        /// string for an unknown key.
        /// </summary>
        private string controlName2Record(string c_name)
        {
            for (int i = 0; i < objectTable.Length; i++)
            {
                if (objectTable[i][0] == c_name)
                {
                    return objectTable[i][1];
                }
            }
            return "";
        }

        /// <summary>
        /// Pushes a value from the unit into each matching control by comparing var_name with the
        /// Tag of the widget inside each infoLabel. Widget kinds are told apart by exact type name,
        /// so subclasses of these types are not matched.
        /// </summary>
        private void ctlSetvalue(string var_name, string var_val)
        {
            foreach (var ctl in my_controls)
            {
                if (ctl.dat != null)
                {
                    // handle combo boxes
                    if (ctl.dat.GetType().ToString() == "System.Windows.Controls.ComboBox")
                    {
                        // A combo selects the item whose Value equals var_val, ignoring case. The
                        // method returns at the first combo whose Tag matches, whether or not a
                        // matching item was found, so later controls are not visited.
                        int n = 0;
                        if ((ctl.dat as ComboBox).Tag.ToString() == var_name)
                        {
                            ComboBox cbx = (ctl.dat as ComboBox);
                            foreach (RuleEditor_2.r_ComboBoxItem cbx_item in cbx.Items)
                            {
                                if (cbx_item.Value.ToString().ToLower() == var_val.ToLower())
                                {
                                    cbx.SelectedIndex = n;
                                    return;
                                }
                                n++;
                            }
                            return;
                        }
                    }
                    if (ctl.dat.GetType().ToString() == "WpfApp3.ToggleSwitch")
                    {
                        if ((ctl.dat as ToggleSwitch).Tag.ToString() == var_name)
                        {
                            // Toggle values are parsed as hex: "0" turns the switch off, and "1"
                            // or "A" turn it on. Text that is not hex throws a FormatException.
                            int i = int.Parse(var_val, System.Globalization.NumberStyles.HexNumber);
                            if (i == 0)
                            {
                                (ctl.dat as ToggleSwitch).state = false;
                            }
                            else
                            {
                                (ctl.dat as ToggleSwitch).state = true;
                            }
                        }
                    }
                    if (ctl.dat.GetType().ToString() == "WpfApp3.txtSaveWidget")
                    {
                        if (var_name == "pairTO")
                        {
                            System.Console.WriteLine("Gotcha");
                        }
                        // With dispFmt U8, hex is shown in decimal: updateMedia sends a dim level
                        // of 30 as "1E", and it is shown here as 30. Other formats are shown as
                        // given.
                        if ((ctl.dat as txtSaveWidget).txt.Tag.ToString() == var_name)
                        {
                            if (ctl.dispFmt == "U8")
                            {
                                int i = int.Parse(var_val, System.Globalization.NumberStyles.HexNumber);
                                var_val = i.ToString();
                            }
                            (ctl.dat as txtSaveWidget).txt.Text = var_val;
                        }
                    }
                    if (ctl.dat.GetType().ToString() == "System.Windows.Controls.Label")
                    {
                        // Labels take the value verbatim.
                        if ((ctl.dat as Label).Tag.ToString() == var_name)
                        {
                            (ctl.dat as Label).Content = var_val;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes visible each menu button whose Tag appears in the model's settings row; it never
        /// hides a button. In factory mode the button tagged rnfactopts is shown as well.
        /// </summary>
        private void initMenu()
        {
            string s1 = "";

            for (int i = 0; i < settings.Length; i++)
            {
                if (settings[i][0] == _r.model)
                {
                    s1 = settings[i][1];
                    break;
                }
            }

            string[] menuList = s1.Split('~');

            foreach (string mn in menuList)
            {
                foreach (Button b in PropertyMenu.Children.OfType<Button>())
                {
                    if (b.Tag.ToString() == mn)
                    {
                        b.Visibility = Visibility.Visible;
                    }
                }
            }
            if (_m.factoryMode == true)
            {
                foreach (Button b in PropertyMenu.Children.OfType<Button>())
                {
                    if (b.Tag.ToString() == "rnfactopts")
                    {
                        b.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the unit's levels into each strip's slider on the dispatcher thread, keyed by the
        /// strip's channel rather than its position. Each strip's fireEvent is cleared while its
        /// slider is set.
        /// </summary>
        private void updateLevels(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                int x = 0;
                foreach (Attenuator a in LevelControls.Children)
                {
                    a.fireEvent = false;
                    a.s1.Value = _r._l[a._chan];
                    x++;
                    a.fireEvent = true;
                }
            }));
        }

        /// <summary>
        /// A value of exactly 1 in _oa for the strip's channel turns PH on, and any other value
        /// turns it off. The label is refreshed after fireEvent is restored.
        /// </summary>
        private void updateOutAttens(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                int x = 0;
                foreach (Attenuator a in LevelControls.Children)
                {
                    a.fireEvent = false;
                    if (_r._oa[a._chan] == 1)
                    {
                        a.PH.state = true;
                    }
                    else
                    {
                        a.PH.state = false;
                    }
                    x++;
                    a.fireEvent = true;
                    a.updateOALabel();
                }
            }));
        }

        /// <summary>
        /// Refreshes the media and device-setting controls from the unit on the dispatcher thread.
        /// Numeric settings go to ctlSetvalue as hex strings because the U8 text widgets and the
        /// toggles parse hex, so the same number shows in decimal there.
        /// </summary>
        public void updateMedia(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                avrcpTitle.Content = _r.media_title;
                avrcpArtist.Content = _r.media_artist;
                PinPairSwitch.state = _r.bt_pin_pair_enable;
                LinkbackSwitch.state = _r.bt_link_back_enable;

                ctlSetvalue("btPairDisable", _r.bt_pair_btn_disable.ToString());
                ctlSetvalue("ledDIM", _r.bt_led_dim_val.ToString("X"));
                ctlSetvalue("ledTO", _r.bt_led_dim_timeout.ToString("X"));
                ctlSetvalue("pairTO", _r.bt_pair_timeout.ToString("X"));
                ctlSetvalue("btName", _r.bt_device_name);
                ctlSetvalue("iissr", _r.mcu_audio_sample_rate.ToString());
                ctlSetvalue("btSum", _r.mcu_audio_mix_chan_1_2.ToString());

                // Pairing states 0 and 1 show the local device name with a status. State 2 shows
                // the peer's name and reveals bt_paired_device. Other values leave the text as it
                // was, and this method never hides bt_paired_device again.
                switch (_r.bt_pairing_state)
                {
                    case (0):
                        bt_paired_device_2.Content = _r.bt_device_name + " Bluetooth Ready";
                        break;
                    case (1):
                        bt_paired_device_2.Content = _r.bt_device_name + " Pairing On";
                        break;
                    case (2):
                        bt_paired_device_2.Content = _r.bt_peer_name + " Connected";
                        bt_paired_device.Visibility = Visibility.Visible;
                        break;
                }

                // Exactly one of the play and pause buttons is visible, matching the unit's
                // playing flag.
                if (_r.bt_playing == true)
                {
                    BT_Pause.Visibility = Visibility.Visible;
                    BT_Play.Visibility = Visibility.Collapsed;
                }
                else
                {
                    BT_Pause.Visibility = Visibility.Collapsed;
                    BT_Play.Visibility = Visibility.Visible;
                }
                LinkbackSwitch.state = _r.bt_link_back_enable;
                if (!String.IsNullOrEmpty(_r.bt_led_dim_val.ToString()))
                {

                    led_dim_Level_k.Text = _r.bt_led_dim_val.ToString();
                }

                if (!String.IsNullOrEmpty(_r.bt_led_dim_timeout.ToString()))
                {
                    led_dim_timeout.Text = _r.bt_led_dim_timeout.ToString();
                }
                if (!String.IsNullOrEmpty(_r.bt_pair_timeout.ToString()))
                {
                    bt_pair_timeout.Text = _r.bt_pair_timeout.ToString();

                }

                PinPairSwitch.state = _r.bt_pin_pair_enable;
                if (!String.IsNullOrEmpty(_r.bt_device_name))
                {
                    // Removes every closing brace, the character clk_bt_name uses to end the name
                    // frame.
                    bt_custom_name.Text = _r.bt_device_name.Replace("}", "");
                }
            }));
        }

        /// <summary>
        /// Gives every menu button the default style from the main window's resources; menu then
        /// highlights the pressed one. Every child of PropertyMenu is treated as a Button.
        /// </summary>
        private void ResetDashboardButtons()
        {
            MainWindow mw = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            this._m = mw;
            Style s1 = (Style)mw.FindResource("ButtonStyle99");
            foreach (Button btn in PropertyMenu.Children)
            {
                btn.Style = s1;
            }
        }

        /// <summary>
        /// Shows each DockPanel whose Name equals the tag and collapses all others, so no tab is
        /// shown when nothing matches.
        /// </summary>
        private void setTabPanel(string tag)
        {
            foreach (DockPanel dp in tabPanel.Children)
            {
                if (dp.Name == tag)
                {
                    dp.Visibility = Visibility.Visible;
                }
                else
                {
                    dp.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Menu button handler: it restyles the buttons, shows the tab named by the button's Tag,
        /// and queues the state queries again. OnLoad(null, null) binds to the RoutedEventArgs
        /// overload, the more specific of the two.
        /// </summary>
        private void menu(object sender, RoutedEventArgs e)
        {
            ResetDashboardButtons();
            ((Button)sender).Style = (Style)FindResource("ButtonStyle3");
            setTabPanel(((Button)sender).Tag.ToString());
            OnLoad(null, null);
        }

        /// <summary>
        /// Searches the whole visual tree under status for labels tagged "ver" and shows the unit's
        /// version in each one.
        /// </summary>
        public void setVer()
        {
            foreach (Label l in FindVisualChildren<Label>(status))
            {
                if (l.Tag.ToString() == "ver")
                {
                    l.Content = _r.version;
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread and updates both the table-driven firmware row and any
        /// labels tagged "ver".
        /// </summary>
        private void updateRNVersion(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                ctlSetvalue("rn_fw_ver", _r.version);
                setVer();
            }));
        }

        /// <summary>
        /// Queues the pressed button's Tag as a command, using the queue's default arguments.
        /// </summary>
        private void updateUnit(object sender, RoutedEventArgs e)
        {
            _m.cmdQ.add2Q(_r, ((Button)sender).Tag.ToString());
        }

        /// <summary>
        /// Queues the Tag text with the extra arguments 1 and 7770, the same pair sendFactoryReset
        /// uses.
        /// </summary>
        private void sendRNCommand(object sender, RoutedEventArgs e)
        {
            string cmd = ((Button)sender).Tag.ToString();
            _m.cmdQ.add2Q(_r, cmd, 1, 7770);
        }

        /// <summary>
        /// FilterIndex is 1-based, so 2 preselects All files. A cancelled dialog leaves FileName
        /// empty, which FactoryProgram treats as no selection.
        /// </summary>
        string openFile()
        {
            string strFileName = string.Empty;
            string path = string.Empty;
            // Configure open file dialog box
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = @"c:\";

            dlg.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            dlg.FilterIndex = 2;
            // RestoreDirectory puts the process's current directory back after the dialog closes.
            dlg.RestoreDirectory = true;

            // Show open file dialog box
            dlg.ShowDialog();

            strFileName = dlg.FileName;
            return strFileName;
        }

        /// <summary>
        /// Depth-first walk of the visual tree: children are visited in index order, and each
        /// matching child is yielded before its own descendants.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null && child is T)
                {
                    yield return (T)child;
                }

                foreach (T childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }

        /// <summary>
        /// Queues the state queries for the unit: a binary query packet, then QC and QL for every
        /// model, with more for specific models. DD-RN31, DD-RN40 and DD-RN42 also queue QR, QG and
        /// QP and a second QL. RU-NMP44 queues its QV queries and QML0 with 8 and 0 as extra
        /// arguments.
        /// </summary>
        void OnLoad(object sender, RoutedEventArgs e)
        {
            byte[] qd = { 0x51, 0x44, 0x53, 0xFF };
            _m.cmdQ.add2Q(_r, qd);
            _m.cmdQ.add2Q(_r, "QC");
            _m.cmdQ.add2Q(_r, "QL");
            if (_r.model == "DD-RN31" || _r.model == "DD-RN40" || _r.model == "DD-RN42")
            {
                _m.cmdQ.add2Q(_r, "QR");
                _m.cmdQ.add2Q(_r, "QG");
                _m.cmdQ.add2Q(_r, "QP");
                _m.cmdQ.add2Q(_r, "QL");
            }
            if (_r.model == "RU-NMP44")
            {
                _m.cmdQ.add2Q(_r, "QVTH", 8, 0);
                _m.cmdQ.add2Q(_r, "QVMO", 8, 0);
                _m.cmdQ.add2Q(_r, "QVOO", 8, 0);
                _m.cmdQ.add2Q(_r, "QVRT", 8, 0);
                // Mic Levels cmd
                _m.cmdQ.add2Q(_r, "QML0", 8, 0);
            }
        }

        /// <summary>
        /// Reuses an open window named INSP plus the unit key and raises it; otherwise it creates
        /// one with that name so the next call finds it.
        /// </summary>
        private void openInspector(object sender, RoutedEventArgs e)
        {
            bool s = true;
            foreach (Window a1 in Application.Current.Windows)
            {
                if (a1.Name == "INSP" + _r.key)
                {
                    s = false;
                    a1.Show();
                    a1.Activate();
                    a1.BringIntoView();

                }
            }
            if (s == true)
            {
                CommInspector req = new CommInspector(_r);
                req.Name = "INSP" + _r.key;
                req.Title = _r.userSuppliedName + " Inspector";
                req.Show();
            }
        }

        /// <summary>
        /// Sends a fixed hex payload to the unit's address on port 8700 through the main window.
        /// </summary>
        private void IDMe(object sender, RoutedEventArgs e)
        {
            _m.sendBytes2Unit(_r.ip, 8700, "ffff002000a7000054bf6483c8350000417564696e617465072e006300000064");
        }

        /// <summary>
        /// Shifts every visible strip by the button's Tag, clamped to 0..64, and queues SL with the
        /// channel and the level in two digits. Example: channel 3 at 60 with Tag 10 gives 70,
        /// which is clamped to 64, so the command is "SL364". At 2 with Tag -5 the result is
        /// "SL300". Fractional values are truncated by the int cast.
        /// </summary>
        private void SetLevelFromTag(object sender, RoutedEventArgs e)
        {
            int x = 0;
            int y = Convert.ToInt16((sender as Button).Tag.ToString());
            foreach (Attenuator a in LevelControls.Children)
            {
                if (a.s1.Visibility == Visibility.Visible)
                {
                    double atn = a.s1.Value + y;
                    if (atn > 64)
                    {
                        atn = 64;
                    }
                    else if (atn < 0)
                    {
                        atn = 0;
                    }
                    _m.cmdQ.add2Q(_r, "SL" + a._chan + ((int)atn).ToString("D2"));
                }
                x++;
            }
        }

        private void SetMixChan(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Gain combos built by loadInputs, one per input channel in channel order, read by index
        /// in updateInputs.
        /// </summary>
        private List<ComboBox> gainSelects = new List<ComboBox>();
        /// <summary>
        /// Phantom toggles, parallel to gainSelects.
        /// </summary>
        private List<ToggleSwitch> phantomSwitches = new List<ToggleSwitch>();
        /// <summary>
        /// Route toggles from loadRoutes, in routeTags order; showRoutes reads them.
        /// </summary>
        private List<ToggleSwitch> routeSwitches = new List<ToggleSwitch>();
        /// <summary>
        /// The eight route names. Each is shown as a toggle in loadRoutes and sent as SR, the tag,
        /// and 1 or 0, such as "SRMRL1".
        /// </summary>
        private string[] routeTags = { "MRR", "MRL", "MLR", "MLL", "RRR", "RRL", "RLR", "RLL" };

        /// <summary>
        /// True when the model's settings row lists the tab tag; a model with no row has no tabs.
        /// </summary>
        private bool modelHasTab(string tab)
        {
            for (int i = 0; i < settings.Length; i++)
            {
                if (settings[i][0] == _r.model)
                {
                    return settings[i][1].Split('~').Contains(tab);
                }
            }
            return false;
        }

        /// <summary>
        /// Builds one row per input channel with a gain choice and a phantom switch, but only for
        /// models whose settings list input. Both refresh events go to updateInputs.
        /// </summary>
        private void loadInputs()
        {
            if (!modelHasTab("input"))
            {
                return;
            }
            StackPanel sp = new StackPanel();
            for (int i = 0; i < _r.inChans; i++)
            {
                // Each closure needs its own copy: a for-loop variable is shared by all
                // iterations, so capturing i would make every handler use the final channel count.
                int ch = i;
                ComboBox gain = new ComboBox();
                gain.Width = 80;
                gain.Items.Add("Gain 1");
                gain.Items.Add("Gain 2");
                gain.Items.Add("Gain 3");
                // _g holds a zero-based gain index, and the command adds 1, so index 2 on channel
                // 1 queues "SG13".
                gain.SelectedIndex = _r._g[ch];
                gain.SelectionChanged += ((object s, SelectionChangedEventArgs e) =>
                {
                    if (fireEvent && gain.SelectedIndex >= 0)
                    {
                        _m.cmdQ.add2Q(_r, "SG" + ch + (gain.SelectedIndex + 1));
                    }
                });
                ToggleSwitch phantom = new ToggleSwitch();
                // Phantom is on only when the cached value is exactly 1. The click handler flips
                // the state itself and queues SP with the channel and 1 or 0.
                phantom.state = _r._p[ch] == 1;
                phantom.Click += ((object s, RoutedEventArgs e) =>
                {
                    phantom.state = !phantom.state;
                    _m.cmdQ.add2Q(_r, "SP" + ch + (phantom.state ? "1" : "0"));
                });
                Label name = new Label();
                name.Content = "Input " + (ch + 1);
                name.Width = 150;
                Label ph = new Label();
                ph.Content = "Phantom";
                StackPanel row = new StackPanel();
                row.Orientation = Orientation.Horizontal;
                row.Children.Add(name);
                row.Children.Add(gain);
                row.Children.Add(ph);
                row.Children.Add(phantom);
                sp.Children.Add(row);
                gainSelects.Add(gain);
                phantomSwitches.Add(phantom);
            }
            input.Children.Add(sp);
            _r.gainsUpdated += updateInputs;
            _r.phantomsUpdated += updateInputs;
        }

        /// <summary>
        /// Reapplies the cached gains and phantom states with fireEvent cleared, so setting
        /// SelectedIndex does not queue SG back. It reads _g and _p by the indices of the built
        /// rows.
        /// </summary>
        private void updateInputs(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                fireEvent = false;
                for (int i = 0; i < gainSelects.Count; i++)
                {
                    gainSelects[i].SelectedIndex = _r._g[i];
                    phantomSwitches[i].state = _r._p[i] == 1;
                }
                fireEvent = true;
            }));
        }

        /// <summary>
        /// Builds one toggle per route tag for models whose settings list routing, then shows the
        /// cached route state. foreach gives each iteration its own tag, so each handler sends its
        /// own route.
        /// </summary>
        private void loadRoutes()
        {
            if (!modelHasTab("routing"))
            {
                return;
            }
            StackPanel sp = new StackPanel();
            foreach (string tag in routeTags)
            {
                ToggleSwitch tgl = new ToggleSwitch();
                tgl.Tag = tag;
                tgl.Click += ((object s, RoutedEventArgs e) =>
                {
                    tgl.state = !tgl.state;
                    _m.cmdQ.add2Q(_r, "SR" + tag + (tgl.state ? "1" : "0"));
                });
                Label name = new Label();
                name.Content = tag;
                name.Width = 150;
                StackPanel row = new StackPanel();
                row.Orientation = Orientation.Horizontal;
                row.Children.Add(name);
                row.Children.Add(tgl);
                sp.Children.Add(row);
                routeSwitches.Add(tgl);
            }
            routing.Children.Add(sp);
            showRoutes();
            _r.routeUpdated += updateRoutes;
        }

        /// <summary>
        /// tag2idx maps a route tag to a position in the unit's route string. The switch is on only
        /// when that position exists and holds '1'.
        /// </summary>
        private void showRoutes()
        {
            foreach (ToggleSwitch tgl in routeSwitches)
            {
                int idx = PacketBridge_ext.tag2idx(tgl.Tag.ToString());
                tgl.state = idx < _r.route.Length && _r.route[idx] == '1';
            }
        }

        private void updateRoutes(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                showRoutes();
            }));
        }

        /// <summary>
        /// Sends one printer command string per call to the printer queue named in the code. The
        /// sequence is a start, a barcode of the MAC with colons removed, the MAC as text, the
        /// model line, then an end.
        /// </summary>
        private void printLabel(object sender, RoutedEventArgs e)
        {
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^XA");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FO265,27");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^BCN,65,N,N,N");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.mac.Replace(":", "") + "^FS");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^AD,30,0");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FO250,95");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.mac + "^FS");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^AD,30,0");
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FO300,130");
            // The model line gets a suffix chosen by substrings of dantemodel, checked in order: X
            // for the first, D for either of the next two, none otherwise.
            if (_r.dantemodel.Contains("UltimoX"))
            {
                RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.model + "    X^FS");
            }
            else if (_r.dantemodel.Contains("Embedded") || _r.dantemodel.Contains("DanteEP"))
            {
                RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.model + "    D^FS");
            }
            else
            {
                RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^FD" + _r.model + "^FS");
            }
            RAWPOSPrinter.SendStringToPrinter("ZDesigner", "^XZ");
        }

        /// <summary>
        /// Launches an external SSH client with the unit's address as its only argument. If the
        /// address does not parse, nothing is started.
        /// </summary>
        private void clk_ssh(object sender, RoutedEventArgs e)
        {
            IPAddress address;
            if (!IPAddress.TryParse(_r.ip, out address))
            {
                return;
            }
            Process.Start(new ProcessStartInfo
            {
                FileName = "putty.exe",
                Arguments = address.ToString()
            });
        }

        /// <summary>
        /// Uploads the file named by currentFile to a fixed path on the unit over SCP, with the
        /// user name and authentication methods given inline. clk_selectFile must have set
        /// currentFile first. The client is disposed when the block ends.
        /// </summary>
        private void clk_scp(object sender, RoutedEventArgs e)
        {
            using (var client = new Renci.SshNet.ScpClient(new Renci.SshNet.ConnectionInfo(_r.ip, "root", new Renci.SshNet.PasswordAuthenticationMethod("root", ""), new Renci.SshNet.PrivateKeyAuthenticationMethod("rsa.key"))))
            {
                var file = new FileInfo(currentFile.Content.ToString());

                client.Connect();
                client.Upload(file, "/home/root/" + "bu.tar");
            }
        }

        /// <summary>
        /// Picks a file through the main window's programmer object and shows its name in
        /// currentFile, where clk_scp reads it.
        /// </summary>
        private void clk_selectFile(object sender, RoutedEventArgs e)
        {
            _m.pic.strFileName = _m.pic.openFile();
            currentFile.Content = _m.pic.strFileName;
        }

        /// <summary>
        /// Four-byte command: two fixed bytes, 0x01, then the button's Tag parsed as hex, so Tag
        /// "0B" gives 0x0B. A Tag that is not hex throws.
        /// </summary>
        private void clk_bt(object sender, RoutedEventArgs e)
        {
            byte[] x1 = new byte[4];
            string b = ((Button)sender).Tag.ToString();
            x1[0] = 0x43;
            x1[1] = 0x4D;
            x1[2] = 0x01;
            x1[3] = Convert.ToByte(b, 16);
            _m.cmdQ.add2Q(_r, x1, 1, 470);
        }

        /// <summary>
        /// Only three bytes are filled and the fourth stays zero. The Tag is read as hex, which is
        /// how handleLinkBack and handlePairMode pass their codes.
        /// </summary>
        private void clk_bt_con(object sender, RoutedEventArgs e)
        {
            byte[] x1 = new byte[4];
            string b = ((Button)sender).Tag.ToString();
            x1[0] = 0x43;
            x1[1] = 0x42;
            x1[2] = Convert.ToByte(b, 16);
            _m.cmdQ.add2Q(_r, x1, 1, 70);
        }

        /// <summary>
        /// Three fixed bytes with the queue arguments 1 and 70; OnLoad sends a four-byte variant of
        /// this packet.
        /// </summary>
        private void clk_get_all_info(object sender, RoutedEventArgs e)
        {
            byte[] x1 = new byte[3];
            x1[0] = 0x44;
            x1[1] = 0x53;
            x1[2] = 0xFF;
            _m.cmdQ.add2Q(_r, x1, 1, 70);
        }

        /// <summary>
        /// Two fixed bytes then the Tag as hex; the fourth byte stays zero.
        /// </summary>
        private void clk_bt_stat(object sender, RoutedEventArgs e)
        {
            byte[] x1 = new byte[4];
            string b = ((Button)sender).Tag.ToString();
            x1[0] = 0x53;
            x1[1] = 0x42;
            x1[2] = Convert.ToByte(b, 16);
            _m.cmdQ.add2Q(_r, x1, 1, 70);
        }

        /// <summary>
        /// Same layout as clk_bt_stat with a different second byte.
        /// </summary>
        private void clk_music_stat(object sender, RoutedEventArgs e)
        {
            byte[] x1 = new byte[4];
            string b = ((Button)sender).Tag.ToString();
            x1[0] = 0x53;
            x1[1] = 0x4D;
            x1[2] = Convert.ToByte(b, 16);
            _m.cmdQ.add2Q(_r, x1, 1, 70);
        }

        /// <summary>
        /// Same layout as clk_bt_stat with different fixed bytes.
        /// </summary>
        private void clk_mem_stat(object sender, RoutedEventArgs e)
        {
            byte[] x1 = new byte[4];
            string b = ((Button)sender).Tag.ToString();
            x1[0] = 0x52;
            x1[1] = 0x44;
            x1[2] = Convert.ToByte(b, 16);
            _m.cmdQ.add2Q(_r, x1, 1, 70);
        }

        /// <summary>
        /// Frames the text box contents as BTNAME{name} in UTF-8: 7 prefix bytes, the name bytes,
        /// then a closing brace. A three-byte name therefore gives an 11-byte command; a character
        /// that needs several UTF-8 bytes adds more than one.
        /// </summary>
        private void clk_bt_name(object sender, RoutedEventArgs e)
        {
            UTF8Encoding encoding = new UTF8Encoding();

            byte[] name = encoding.GetBytes(bt_custom_name.Text);
            byte[] x1 = new byte[7 + name.Length + 1];
            string b = "BTNAME{";
            Buffer.BlockCopy(encoding.GetBytes(b), 0, x1, 0, 7);
            Buffer.BlockCopy(name, 0, x1, 7, name.Length);

            x1[7 + name.Length] = (byte)'}';
            _m.cmdQ.add2Q(_r, x1);
        }

        /// <summary>
        /// Flips the switch, then stores code 07 for on or 08 for off in its Tag and reuses
        /// clk_bt_con to send it. The Tag is overwritten on every click.
        /// </summary>
        private void handleLinkBack(object sender, RoutedEventArgs e)
        {
            ToggleSwitch toggle = sender as ToggleSwitch;
            if (toggle.state == true)
            {
                toggle.state = false;
            }
            else
            {
                toggle.state = true;
            }
            if (toggle.state == true)
            {
                toggle.Tag = "07";
            }
            else
            {
                toggle.Tag = "08";
            }
            clk_bt_con(toggle, e);
        }
        /// <summary>
        /// Same pattern as handleLinkBack, with 09 for on and 0A for off.
        /// </summary>
        private void handlePairMode(object sender, RoutedEventArgs e)
        {
            ToggleSwitch toggle = sender as ToggleSwitch;
            if (toggle.state == true)
            {
                toggle.state = false;
            }
            else
            {
                toggle.state = true;
            }
            if (toggle.state == true)
            {
                toggle.Tag = "09";
            }
            else
            {
                toggle.Tag = "0A";
            }
            clk_bt_con(toggle, e);
        }

        /// <summary>
        /// Calls the query overload only while the window is not yet loaded; once IsLoaded is true
        /// it does nothing. The inner call binds to the RoutedEventArgs overload, not back to this
        /// one.
        /// </summary>
        void OnLoad(object sender, EventArgs e)
        {
            if (!this.IsLoaded)
            {
                OnLoad(null, null);
            }
        }

        /// <summary>
        /// Cleared while the code itself sets control values, so change handlers that check it skip
        /// sending. Each clear in this class is followed by a set back to true.
        /// </summary>
        public bool fireEvent = true;

        /// <summary>
        /// Tags 01, 02 and 03 take the fourth byte from the dim level, dim timeout and pair timeout
        /// boxes, parsed as decimal 0 to 255; other tags leave it zero. Text that is not a number,
        /// or is too large, throws.
        /// </summary>
        private void dev_ctl(object sender, RoutedEventArgs e)
        {
            byte[] x1 = new byte[4];
            string b = ((Button)sender).Tag.ToString();
            x1[0] = 0x44;
            x1[1] = 0x53;
            x1[2] = Convert.ToByte(b, 16);
            if (b == "01")
            {
                x1[3] = Convert.ToByte(led_dim_Level_k.Text);
            }
            if (b == "02")
            {
                x1[3] = Convert.ToByte(led_dim_timeout.Text);
            }
            if (b == "03")
            {
                x1[3] = Convert.ToByte(bt_pair_timeout.Text);
            }
            _m.cmdQ.add2Q(_r, x1);
        }

        /// <summary>
        /// Three fixed bytes then the Tag as hex; OnLoad sends the same packet with 0xFF as the
        /// last byte.
        /// </summary>
        private void dev_qry(object sender, RoutedEventArgs e)
        {
            byte[] x1 = new byte[4];
            string b = ((Button)sender).Tag.ToString();
            x1[0] = 0x51;
            x1[1] = 0x44;
            x1[2] = 0x53;
            x1[3] = Convert.ToByte(b, 16);
            _m.cmdQ.add2Q(_r, x1);
        }


        /// <summary>
        /// Three header bytes then at most four bytes of the PIN. A shorter PIN leaves the rest
        /// zero, and extra characters are dropped.
        /// </summary>
        private void clk_bt_save_pin(object sender, RoutedEventArgs e)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] x1 = new byte[7];
            string b = ((Button)sender).Tag.ToString();
            x1[0] = 0x43;
            x1[1] = 0x42;
            x1[2] = Convert.ToByte(b, 16);
            byte[] pin = encoding.GetBytes(bt_pair_pin.Text);
            Buffer.BlockCopy(pin, 0, x1, 3, Math.Min(pin.Length, 4));
            _m.cmdQ.add2Q(_r, x1);
        }

        /// <summary>
        /// Detaches every handler this window attached, so the unit, which stays in the main
        /// window's table after the window closes, no longer calls into the window or keeps it
        /// reachable. Removing a handler that was never added, as with mediaUpdated on models
        /// without an updater, does nothing.
        /// </summary>
        private void doClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _r.mediaUpdated -= updateMedia;
            _r.versionUpdated -= updateRNVersion;
            _r.levelsUpdated -= updateLevels;
            _r.outAttensUpdated -= updateOutAttens;
            _r.rnV2Received -= v2Handler;
            _r.gainsUpdated -= updateInputs;
            _r.phantomsUpdated -= updateInputs;
            _r.routeUpdated -= updateRoutes;
            _r.varUpdated -= varHandler;

        }

        /// <summary>
        /// Chooses a help topic by model, with Controllable as the default. If a HelpForm named
        /// HelpMe is open, it is activated, its menu and topic are switched and it is restored from
        /// minimized; otherwise a new one opens on the topic.
        /// </summary>
        private void HelpMe_atten(object sender, RoutedEventArgs e)
        {
            string s = "Controllable";
            switch (_r.model)
            {
                case ("RU-NMP44"):
                    s = "nmp44-atten";
                    break;
                case ("DD-RN31"):
                case ("DD-RN40"):
                case ("DD-RN42"):
                    s = "rn-atten";
                    break;
            }
            ELRIVELConsoleWPF.HelpForm helpForm = Application.Current.Windows.OfType<ELRIVELConsoleWPF.HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();

            if (helpForm == null)
            {
                // Show Regular Help
                ELRIVELConsoleWPF.HelpForm h2 = new ELRIVELConsoleWPF.HelpForm(_m, s);
                h2.Show();
            }
            else
            {
                helpForm.Activate();
                helpForm.ProcessHelpMenu(s);
                helpForm.HelpTopic(s);
                helpForm.WindowState = WindowState.Normal;
            }
        }
        /// <summary>
        /// Same lookup as HelpMe_atten with per-model topics; D-BTN44 maps to the DD-BTN44 topic.
        /// </summary>
        private void HelpMe(object sender, RoutedEventArgs e)
        {
            string s = "Controllable";
            switch (_r.model)
            {
                case ("RU-NMP44"):
                    s = "RU-NMP44";
                    break;
                case ("DD-RN31"):
                case ("DD-RN40"):
                case ("DD-RN42"):
                    s = "DD-RN Series";
                    break;
                case ("D-BTN44"):
                    s = "DD-BTN44";
                    break;
            }
            ELRIVELConsoleWPF.HelpForm helpForm = Application.Current.Windows.OfType<ELRIVELConsoleWPF.HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();

            if (helpForm == null)
            {
                // Show Regular Help
                ELRIVELConsoleWPF.HelpForm h2 = new ELRIVELConsoleWPF.HelpForm(_m, s);
                h2.Show();
            }
            else
            {
                helpForm.Activate();
                helpForm.ProcessHelpMenu(s);
                helpForm.HelpTopic(s);
                helpForm.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Starts a factory firmware load. A file must be chosen, or a message is shown and nothing
        /// is sent. The file and, when present, the first ControlUpdate in the fwupdate panel are
        /// handed to the main window's programmer object. The unit's MAC is then stored in
        /// wait4upgradeMAC, and only after that is BOOTLOAD queued.
        /// </summary>
        private void FactoryProgram(object sender, RoutedEventArgs e)
        {
            strFileName = openFile();
            if (string.IsNullOrEmpty(strFileName))
            {
                MessageBox.Show("Please Select A Firmware File");
                return;
            }
            _m.pic.strFileName = strFileName;
            ControlUpdate cu = fwupdate.Children.OfType<ControlUpdate>().FirstOrDefault();
            if (cu != null)
            {
                cu.flashTrace.Text = "";
                cu.updateinprogress = true;
                _m.pic._me = cu;
            }
            _m.wait4upgradeMAC = _r.mac;
            _m.pic.updateFlashThingy("Waiting for Boot Loader...", true);
            _m.cmdQ.add2Q(_r, "BOOTLOAD", 8, 0, null);
        }

        private void PROGRAM(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only a Yes answer queues the Tag command, with the same extra arguments as
        /// sendRNCommand.
        /// </summary>
        private void sendFactoryReset(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("This will reset the configuration to the factory defaults.  Audio will not process while this operation is taking place.  Are you sure?",
            "Reset Confirmation",
            MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                string cmd = ((Button)sender).Tag.ToString();
                _m.cmdQ.add2Q(_r, cmd, 1, 7770);
            }
        }
        /// <summary>
        /// Opens or reuses the help window on the fixed media topic, in the same way as HelpMe.
        /// </summary>
        private void HelpMe_bt(object sender, RoutedEventArgs e)
        {
            string s = "btn44-media";
            ELRIVELConsoleWPF.HelpForm helpForm = Application.Current.Windows.OfType<ELRIVELConsoleWPF.HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();

            if (helpForm == null)
            {
                // Show Regular Help
                ELRIVELConsoleWPF.HelpForm h2 = new ELRIVELConsoleWPF.HelpForm(_m, s);
                h2.Show();
            }
            else
            {
                helpForm.Activate();
                helpForm.ProcessHelpMenu(s);
                helpForm.HelpTopic(s);
                helpForm.WindowState = WindowState.Normal;
            }
        }
        /// <summary>
        /// Opens or reuses the help window on the fixed configuration topic, in the same way as
        /// HelpMe.
        /// </summary>
        private void HelpMe_bt_config(object sender, RoutedEventArgs e)
        {
            string s = "btn44-config";
            ELRIVELConsoleWPF.HelpForm helpForm = Application.Current.Windows.OfType<ELRIVELConsoleWPF.HelpForm>().Where(w => w.Name.Equals("HelpMe")).FirstOrDefault();

            if (helpForm == null)
            {
                // Show Regular Help
                ELRIVELConsoleWPF.HelpForm h2 = new ELRIVELConsoleWPF.HelpForm(_m, s);
                h2.Show();
            }
            else
            {
                helpForm.Activate();
                helpForm.ProcessHelpMenu(s);
                helpForm.HelpTopic(s);
                helpForm.WindowState = WindowState.Normal;
            }
        }

    }
}
