/*
 * Registers the reply tokens a remote unit can send and the handlers that parse each reply into
 * fields of a RemoteUnit. Each handler then raises that unit's matching update event.
 * pb_initialization must run on a PacketBridge so its Tokens list pairs every token string with a
 * length, a type and ack, fail or cmd callbacks. Most handlers cut fixed-width fields out of the
 * text payload rc.data; a few read the byte payload rc.raw_data. Level handlers also clear the H2O
 * unit flag through the main window's DU object. updateCapabilities defers all of its work to the
 * UI dispatcher.
 */
using Renci.SshNet.Common;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace WpfApp3
{
    public static class PacketBridge_ext
    {
        /// <summary>
        /// Each flag is a single bit of the unit flag word: H2O is bit 18, QC is bit 7 and BTN is
        /// bit 20.
        /// </summary>
        const ulong UNIT_FFLAG_H2O = 262144;
        const ulong UNIT_FFLAG_QC = 128;
        const ulong UNIT_FFLAG_BTN = 1048576;
        /// <summary>
        /// Fixed slot in the preset arrays that the VAD override and level handlers write into.
        /// </summary>
        const int VD_V_IDX = 5;

        public static void pb_initialization(this PacketBridge p)
        {
            // adding tokens is associating a string (token) with a length and handler functions

            p.Tokens.Add(new rnToken { tok = "V2", len = 2, _type = rnState_t.RN_CMD, ack = processV2, fail = null, cmd = processV2, opt_len = 0 });

           
            p.Tokens.Add(new rnToken { tok = "SL", len = 2, _type = rnState_t.RN_CMD, ack = updateSetLevels, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "SLA", len = 3, _type = rnState_t.RN_CMD, ack = updateSetLevelsAll, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "QC", len = 2, _type = rnState_t.RN_CMD, ack = updateCapabilities, fail = null, cmd = null, opt_len = 0 });
            // ACK and NAK differ from the other tokens by their type. NAK's only callback is
            // killnak.
            p.Tokens.Add(new rnToken { tok = "ACK", len = 3, _type = rnState_t.RN_ACK, ack = null, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "NAK", len = 3, _type = rnState_t.RN_NAK, ack = null, fail = killnak, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "QL", len = 2, _type = rnState_t.RN_CMD, ack = updateQueryLevels, fail = null, cmd = null, opt_len = 0 });
            // QML here and ML below share updateQueryMixLevels, so both replies must use the same
            // channel-then-groups layout.
            p.Tokens.Add(new rnToken { tok = "QML", len = 3, _type = rnState_t.RN_CMD, ack = updateQueryMixLevels, fail = null, cmd = null, opt_len = 1 });
            p.Tokens.Add(new rnToken { tok = "QG", len = 2, _type = rnState_t.RN_CMD, ack = updateQueryGains, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "QP", len = 2, _type = rnState_t.RN_CMD, ack = updateQueryPhantoms, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "SG", len = 2, _type = rnState_t.RN_CMD, ack = updateSetGains, fail = null, cmd = null, opt_len = 1 });
            p.Tokens.Add(new rnToken { tok = "SP", len = 2, _type = rnState_t.RN_CMD, ack = updateSetPhantoms, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "MP", len = 2, _type = rnState_t.RN_CMD, ack = updatePreIndex, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "MR", len = 2, _type = rnState_t.RN_CMD, ack = ackcm, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "DS", len = 2, _type = rnState_t.RN_CMD, ack = updateBTDeviceState, fail = null, cmd = null, opt_len = 1 });
            p.Tokens.Add(new rnToken { tok = "QDS", len = 3, _type = rnState_t.RN_CMD, ack = ackcm, fail = null, cmd = null, opt_len = 1 });
            // SRCSEL, and SVRT below, register no callbacks, so their replies update nothing.
            p.Tokens.Add(new rnToken { tok = "SRCSEL", len = 6, _type = rnState_t.RN_CMD, ack = null, fail = null, cmd = null, opt_len = 1 });  // ignored except for debug
            // ARTIST, TITLE, PEERNAME and PAIR hook their handler into the cmd slot and leave ack
            // empty.
            p.Tokens.Add(new rnToken { tok = "ARTIST", len = 6, _type = rnState_t.RN_CMD, ack = null, fail = null, cmd = updateBTArtist, opt_len = 0 }); // string
            p.Tokens.Add(new rnToken { tok = "TITLE", len = 5, _type = rnState_t.RN_CMD, ack = null, fail = null, cmd = updateBTTitle, opt_len = 0 });  // string
            p.Tokens.Add(new rnToken { tok = "PEERNAME", len = 8, opt_len = 0, _type = rnState_t.RN_CMD, ack = null, cmd = updateBTPeername });  // string
            p.Tokens.Add(new rnToken { tok = "PAIR", len = 4, opt_len = 0, _type = rnState_t.RN_CMD, ack = null, cmd = updateBTPairing });  // string

            p.Tokens.Add(new rnToken { tok = "SM", len = 2, _type = rnState_t.RN_CMD, ack = ackcm, fail = null, cmd = null, opt_len = 1 });
            // SB and CB share updateBTStatus, which switches on the payload's first byte.
            p.Tokens.Add(new rnToken { tok = "SB", len = 2, _type = rnState_t.RN_CMD, ack = updateBTStatus, fail = null, cmd = null, opt_len = 1 });
            p.Tokens.Add(new rnToken { tok = "CB", len = 2, _type = rnState_t.RN_CMD, ack = updateBTStatus, fail = null, cmd = null, opt_len = 1 });
            p.Tokens.Add(new rnToken { tok = "IF0", len = 3, _type = rnState_t.RN_CMD, cmd = null, ack = updateVADFilter, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "SR", len = 2, _type = rnState_t.RN_CMD, cmd = null, ack = updateSetRoute, opt_len = 1 });
            p.Tokens.Add(new rnToken { tok = "QR", len = 2, _type = rnState_t.RN_CMD, cmd = null, ack = updateQueryRoute, opt_len = 0 });


            p.Tokens.Add(new rnToken { tok = "ML", len = 2, _type = rnState_t.RN_CMD, ack = updateQueryMixLevels, fail = null, cmd = null, opt_len = 0 });

            p.Tokens.Add(new rnToken { tok = "VOL", len = 3, _type = rnState_t.RN_CMD, ack = updateVOutOverrideLevels, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "VRR", len = 3, _type = rnState_t.RN_CMD, ack = updateVADReleaseRamp, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "VPC", len = 3, _type = rnState_t.RN_CMD, ack = updateVADPriorityChan, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "VTH", len = 3, _type = rnState_t.RN_CMD, ack = updateVADThreshold, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "VRT", len = 3, _type = rnState_t.RN_CMD, ack = updateVADReleaseTime, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "SVRT", len = 4, _type = rnState_t.RN_CMD, ack = null, fail = null, cmd = null, opt_len = 1 });
            p.Tokens.Add(new rnToken { tok = "VMO", len = 3, _type = rnState_t.RN_CMD, ack = updateVADMXOverride, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "VOO", len = 3, _type = rnState_t.RN_CMD, ack = updateVADOutOverride, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "VVM", len = 3, _type = rnState_t.RN_CMD, ack = updateVADMXLevels, fail = null, cmd = null, opt_len = 1 });
            p.Tokens.Add(new rnToken { tok = "VMO", len = 3, _type = rnState_t.RN_CMD, ack = updateVADMXLevels, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "VAD", len = 3, _type = rnState_t.RN_CMD, ack = updateVADState, fail = null, cmd = null, opt_len = 0 });


            p.Tokens.Add(new rnToken { tok = "PLV", len = 3, _type = rnState_t.RN_CMD, ack = ackcm, fail = null, cmd = null, opt_len = 1 });
            p.Tokens.Add(new rnToken { tok = "PMX", len = 3, _type = rnState_t.RN_CMD, ack = ackcm, fail = null, cmd = null, opt_len = 2 });
            p.Tokens.Add(new rnToken { tok = "PME", len = 3, _type = rnState_t.RN_CMD, ack = ackcm, fail = null, cmd = null, opt_len = 1 });
            p.Tokens.Add(new rnToken { tok = "CM", len = 2, _type = rnState_t.RN_CMD, ack = ackcm, fail = null, cmd = null, opt_len = 1 });
            p.Tokens.Add(new rnToken { tok = "ID", len = 2, _type = rnState_t.RN_CMD, ack = ackcm, fail = null, cmd = null, opt_len = 1 });
            
            p.Tokens.Add(new rnToken { tok = "VUO", len = 3, _type = rnState_t.RN_CMD, ack = updateMeters, fail = null, cmd = null, opt_len = 0 });

            p.Tokens.Add(new rnToken { tok = "OUTMODE", len = 7, _type = rnState_t.RN_CMD, ack = updateOutAttens, fail = null, cmd = null, opt_len = 0 });
            // The token includes the opening brace. Its reply is copied as raw bytes by
            // updatePropData.
            p.Tokens.Add(new rnToken { tok = "GetProps{", len = 9, _type = rnState_t.RN_CMD, ack = updatePropData, fail = null, cmd = null, opt_len = 0 });
            p.Tokens.Add(new rnToken { tok = "Var", len = 3, _type = rnState_t.RN_CMD, ack = updateVarData, fail = null, cmd = null, opt_len = 0 });
        }


        /// <summary>
        /// Splits a V2 reply's raw bytes into typed records and raises OnRnV2Received once per
        /// record. The record count is the byte at offset 0, and records start at offset 18. Each
        /// record has a 16-bit type, then a 16-bit length that counts its own 4 header bytes, then
        /// length-4 data bytes. Example: type 3 with length 10 gives a 6-byte data array and moves
        /// idx from 18 to 28.
        /// </summary>
        public static void processV2(RemoteUnit rn, RNCommand rc)
        {
            UInt16 length;
            UInt16 device = (UInt16)rn._m.DU.danteGet16bitInt(6, rc.raw_data);
            UInt16 items = (UInt16)rn._m.DU.danteGetByte(0, rc.raw_data);
            UInt16 idx = 18;

            // build up list
            while (items > 0)
            {
                UInt16 type = (UInt16)rn._m.DU.danteGet16bitInt(idx, rc.raw_data);
                idx += 2;
                length = (UInt16)rn._m.DU.danteGet16bitInt(idx, rc.raw_data);
                idx += 2;
                items--;

                // The length must be at least 4, because the array size is the record length minus
                // its header.
                byte[] data = new byte[length - 4];

                System.Array.Copy(rc.raw_data, idx, data, 0, data.Length);
                idx += (UInt16)(length - 4);

                rn_v2_EventArgs e = new rn_v2_EventArgs(type, length, rn, data);

                rn.OnRnV2Received(e);

            }
        }

        /// <summary>
        /// Maps a three-letter route tag to its character position in RemoteUnit.route, 0 through 7
        /// in the order listed. Any other tag gives -1.
        /// </summary>
        public static int tag2idx(string tag)
        {

            int res = -1;
            switch (tag)
            {
                case "MRR":
                    res = 0;
                    break;
                case "MRL":
                    res = 1;
                    break;
                case "MLR":
                    res = 2;
                    break;
                case "MLL":
                    res = 3;
                    break;
                case "RRR":
                    res = 4;
                    break;
                case "RRL":
                    res = 5;
                    break;
                case "RLR":
                    res = 6;
                    break;
                case "RLL":
                    res = 7;
                    break;
                default:
                    res = -1;
                    break;
            }
            return res;

        }
        /// <summary>
        /// Each level is two digits followed by one separator character, so n levels take 3n-1
        /// characters and (Length+1)/3 recovers n. Example: an 8-character payload gives 3 levels,
        /// read from offsets 0, 3 and 6.
        /// </summary>
        public static void updateSetLevelsAll(RemoteUnit rn, RNCommand rc)
        {
            // all 3 digit responses
            int items = (rc.data.Length + 1) / 3;

            rn._m.DU.clearUnitFlag(rn, UNIT_FFLAG_H2O);

            for (int i = 0; i < items; i++)
            {
                rn._l[i] = Convert.ToInt16(rc.data.Substring(i * 3 + 0, 2));
            }
            rn.OnLevelUpdated(EventArgs.Empty);
        }

        // VAR
        public static void updateVarData(RemoteUnit rn, RNCommand rc)
        {
            // check for error - 'Unknown ... variable'

            if (rc.data.Contains("Unknown"))
            {
                return;
            }
            // Splits trimmed name=value text. Parts[0] becomes the name and Parts[1] the value;
            // anything after a second '=' is dropped. Example: " x=5 " gives name "x" and value
            // "5".
            string[] Parts = rc.data.Trim().Split('=');

            rn.OnVarUpdated(new rn_v1_var_EventArgs(Parts[0], Parts[1], rn));
        }

        /// <summary>
        /// The payload is a one-digit channel index followed by the level. Example: "312" sets
        /// _l[3] to 12. A direct level change resets the active preset to 0 and then raises both
        /// the level and the preset events.
        /// </summary>
        public static void updateSetLevels(RemoteUnit rn, RNCommand rc)
        {
            rn._preset_active = 0;// kill preset active, 
            int ci = Convert.ToInt16(rc.data.Substring(0, 1));
            rn._m.DU.clearUnitFlag(rn, UNIT_FFLAG_H2O);
            rn._l[ci] = Convert.ToInt16(rc.data.Substring(1));
            rn.OnLevelUpdated(EventArgs.Empty);
            rn.OnPresetUpdated(EventArgs.Empty);
        }
        /// <summary>
        /// Parses the QC capability reply on the UI thread through BeginInvoke, so this method
        /// returns before the unit is updated. Payloads under 6 characters are ignored. Any parse
        /// exception is written to the console rather than thrown.
        /// </summary>
        public static void updateCapabilities(RemoteUnit rn, RNCommand rc)
        {


            System.Windows.Application.Current.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                try
                {
                    // This lookup is only used for setting flags; the display refreshes below go
                    // through rn._m.
                    MainWindow _m = System.Windows.Application.Current.Windows
                    .OfType<MainWindow>()
                    .FirstOrDefault();

                    if (rc.data.Length < 6)
                    {
                        return;
                    }
                   
                    
                    _m.DU.setUnitFlag(rn, UNIT_FFLAG_QC);

                    
                    // e.g. qc:D-BTN21:3.4-88/1:VC(YYYY)DEVID()UID()

                    string[] Parts = rc.data.Split(':');

                    // Fields are colon-separated: model, version, channel counts, then optional
                    // extras. The models listed here also get the BTN flag.
                    if (Parts[0] == "D-BTN44" || Parts[0] == "D-BTN21" || Parts[0] == "EU-BTN21") _m.DU.setUnitFlag(rn, UNIT_FFLAG_BTN); // has a bluetooth TX / RX

                    // Only the models listed here set model and mfr, refresh the display and raise
                    // OnModelUpdated. Any other model leaves the previous values in place.
                    if (Parts[0] == "D-NMC1" || Parts[0] == "D-NLC1" || Parts[0] == "D-NMC1-FACTORY" || Parts[0] == "D-NLC1-FACTORY" || Parts[0] == "D-NMC1R" || Parts[0] == "D-NLC1R")
                    {
                        rn.model = Parts[0];
                        rn.mfr = "ELRIVEL";

                        rn._m.updateDisplay(rn);
                        rn.OnModelUpdated(EventArgs.Empty);
                    }

                    if (rn.version != Parts[1])
                    {  //prevent looping
                        // OnVersionUpdated is raised only when the version text actually changes.
                        rn.version = Parts[1];
                        rn.OnVersionUpdated(EventArgs.Empty);
                    }

                    if (Parts.Length < 3)
                    {
                        return; // could be no additional values
                    }
                    if (!string.IsNullOrEmpty(Parts[2]))
                    {
                        // The channel counts are single digits at fixed positions 3 and 5 of the
                        // third field. Example: a third field whose characters 3 and 5 are "2" and
                        // "4" gives 2 inputs and 4 outputs.
                        rn.inChans = Convert.ToUInt16(Parts[2].Substring(3, 1));
                        rn.outChans = Convert.ToUInt16(Parts[2].Substring(5, 1));
                    }

                    // end points at the last non-empty field. The channel mask is only read when
                    // that field comes after the third.
                    int end = Parts.Length - 1;

                    // last might be empty string
                    if (string.IsNullOrEmpty(Parts[end])) end--;

                    if (end > 2)
                    {
                        if (Parts[end].Contains("OC("))
                        {
                            rn.outChansAvailable = 0;
                            // Mask characters are read from offset 3, so "OC(" must start the
                            // field. Each Y before the closing parenthesis sets bit i. Example:
                            // OC(YNYY) gives 1+4+8 = 13.
                            for (int i = 0; Parts[end].Substring(3 + i, 1) != ")"; i++)
                            {
                                if (Parts[end].Substring(3 + i, 1) == "Y")
                                {
                                    rn.outChansAvailable |= 1 << i;
                                }
                            }
                        }
                        else
                        {
                            // set all of them, to ensure OLD versions work
                            rn.outChansAvailable = 0xF;
                        }
                    }

                    rn._m.updateDisplay(rn);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("QC reply " + rc.data + " not understood: " + ex.Message);
                }
            }));
        }

        public static void updateQueryLevels(RemoteUnit rn, RNCommand rc)
        {
            // Levels come in 6-character groups, and the last 3 characters of each group are the
            // level. Example: a 12-character payload yields 2 levels, read from offsets 3 and 9.
            int items = rc.data.Length / 6;

            rn._m.DU.clearUnitFlag(rn, UNIT_FFLAG_H2O); // clear it

            for (int i = 0; i < items; i++)
            {
                rn._l[i] = Convert.ToInt16(rc.data.Substring(3 + i * 6, 3));
            }
            rn.OnLevelUpdated(EventArgs.Empty);
        }

        public static void updateMeters(RemoteUnit rn, RNCommand rc)
        {

            // Convert the string to an integer
            int number = Convert.ToInt32(rc.data);

            // The whole payload is one integer, stored in meter slot 0. It raises the same event
            // as the level handlers.
            rn._meter[0] = number;
            rn.OnLevelUpdated(EventArgs.Empty);
        }

        public static void updateQueryMixLevels(RemoteUnit rn, RNCommand rc)
        {

            // leading data values

            try
            {
                // The first character is the mix channel and the second is skipped. The rest uses
                // the same 6-character groups as updateQueryLevels and fills row ch of _mix. A
                // malformed group stops the loop and is logged, so earlier entries in that row
                // stay updated.
                int ch = Convert.ToInt16(rc.data.Substring(0, 1));

                // get the levels
                string s = rc.data.Substring(2);

                int items = s.Length / 6;

                rn._m.DU.clearUnitFlag(rn, UNIT_FFLAG_H2O);

                for (int i = 0; i < items; i++)
                {
                    rn._mix[ch, i] = Convert.ToInt16(s.Substring(3 + i * 6, 3));
                }
                rn.OnMixerLevelUpdated(EventArgs.Empty);
            }
            catch (Exception ec)
            {
                System.Console.WriteLine("mix level reply " + rc.data + " not understood: " + ec.Message);

            }

        }
        public static void updateQueryGains(RemoteUnit rn, RNCommand rc)
        {
            // Each 3-character group carries its digit as the third character. Example: a
            // 9-character payload yields 3 gains from offsets 2, 5 and 8, and a hardware 3 is
            // stored as 2.
            int items = rc.data.Length / 3;
            for (int i = 0; i < items; i++)
            {
                rn._g[i] = Convert.ToInt16(rc.data.Substring(2 + i * 3, 1)) - 1; //gains are 123 on hardware so offset by 1 to make 012
            }
            rn.OnGainsUpdated(EventArgs.Empty);
        }
        public static void updateOutAttens(RemoteUnit rn, RNCommand rc)
        {
            // Same 3-character layout as the gain reply, but the digit is stored without the
            // offset.
            int items = rc.data.Length / 3;
            for (int i = 0; i < items; i++)
            {
                rn._oa[i] = Convert.ToInt16(rc.data.Substring(2 + i * 3, 1)); 
            }
            rn.OnOutAttensUpdated(EventArgs.Empty);
        }
        public static void updateQueryPhantoms(RemoteUnit rn, RNCommand rc)
        {
            // Same 3-character layout as the gain reply, with phantom states stored as sent.
            int items = rc.data.Length / 3;
            for (int i = 0; i < items; i++)
            {
                rn._p[i] = Convert.ToInt16(rc.data.Substring(2 + i * 3, 1));
            }
            rn.OnPhantomsUpdated(EventArgs.Empty);
        }
        public static void updatePropData(RemoteUnit rn, RNCommand rc)
        {
            // Copies data_len - 1 raw bytes from the start of raw_data into prop_data, so
            // prop_data must be at least that long.
            Array.Copy(rc.raw_data, rn.prop_data, rc.data_len - 1);
            rn.OnPropsUpdated(EventArgs.Empty);
        }

        public static void updateSetGains(RemoteUnit rn, RNCommand rc)
        {
            // A one-digit channel is followed by the gain, which is shifted down by 1 like the
            // query reply.
            int ci = Convert.ToInt16(rc.data.Substring(0, 1));
            rn._g[ci] = Convert.ToInt16(rc.data.Substring(1)) - 1;
            rn.OnGainsUpdated(EventArgs.Empty);
        }
       
        public static void updateSetPhantoms(RemoteUnit rn, RNCommand rc)
        {
            // A one-digit channel is followed by the phantom state, stored without an offset.
            int ci = Convert.ToInt16(rc.data.Substring(0, 1));
            rn._p[ci] = Convert.ToInt16(rc.data.Substring(1));
            rn.OnPhantomsUpdated(EventArgs.Empty);
        }

        public static void updateBTArtist(RemoteUnit rn, RNCommand rc)
        {
            // The raw payload is one leading byte, then UTF-8 text, then a zero terminator. Bytes
            // 1 to ix-1 are decoded and the last character is dropped. Example: X 'A' 'B' CR 0
            // gives ix 4, copies "AB\r" and stores "AB". A one-character value leaves media_artist
            // unchanged.
            int ix = 0;
            while (rc.raw_data[ix] != 0) ix++;

            Byte[] N = new Byte[ix - 1];
            Array.Copy(rc.raw_data, 1, N, 0, ix - 1);
            string val = Encoding.UTF8.GetString(N);
            if (val.Length > 1)
            { // it comes with a cr
                rn.media_artist = val.Substring(0, val.Length - 1);
            }
            rn.OnMediaUpdated(EventArgs.Empty);
        }

        public static void updateBTTitle(RemoteUnit rn, RNCommand rc)
        {
            // Same layout as updateBTArtist, but any non-empty decoded value is stored without its
            // last character.
            int ix = 0;
            while (rc.raw_data[ix] != 0) ix++;
            Byte[] N = new Byte[ix - 1];
            Array.Copy(rc.raw_data, 1, N, 0, ix - 1);
            string val = Encoding.UTF8.GetString(N);
            if (val.Length > 0)
            { // it comes with a cr

                rn.media_title = val.Substring(0, val.Length - 1);
            }
            rn.OnMediaUpdated(EventArgs.Empty);
        }

        public static void updateBTPeername(RemoteUnit rn, RNCommand rc)
        {

            // Drops the first and last character of the text payload. A non-empty name marks
            // pairing state 2; an empty one marks state 0.
            rn.bt_peer_name = rc.data.Substring(1, rc.data.Length - 2);
            rn.bt_pairing_state = 2;
            if (rn.bt_peer_name.Length > 0)
            {
                rn.bt_pairing_state = 2;
            }
            else
            {
                rn.bt_pairing_state = 0;
            }
            rn.OnMediaUpdated(EventArgs.Empty);
        }


        public static void updateBTDeviceState(RemoteUnit rn, RNCommand rc)
        {
            // The first raw byte selects which setting the reply carries. Code 0xfe carries a
            // UTF-8 device name in the remaining data_len - 1 bytes. The other listed codes carry
            // a one-byte value at raw_data[1]. Unlisted codes change nothing but still raise the
            // media event.
            byte mode = rc.raw_data[0];
            switch (mode)
            {
                case 0xfe:
                    //get length
                    Byte[] N = new Byte[rc.data_len - 1];
                    Array.Copy(rc.raw_data, 1, N, 0, rc.data_len - 1);
                    rn.bt_device_name = Encoding.UTF8.GetString(N);
                    break;
                case 0x01:
                    rn.bt_led_dim_val = rc.raw_data[1];
                    break;
                case 0x02:
                    rn.bt_led_dim_timeout = rc.raw_data[1];
                    break;
                case 0x03:
                    rn.bt_pair_timeout = rc.raw_data[1];
                    break;
                case 0x10:
                    rn.mcu_audio_sample_rate = rc.raw_data[1];
                    break;
                case 0x11:
                    rn.mcu_audio_mix_chan_1_2 = rc.raw_data[1];
                    break;
                case 0x30:
                    rn.bt_pair_btn_disable = rc.raw_data[1];
                    break;

            }
            rn.OnMediaUpdated(EventArgs.Empty);
        }

        public static void updateBTPairing(RemoteUnit rn, RNCommand rc)
        {

            // Any PAIR message sets pairing state 1. updateBTPeername sets 2 or 0, and
            // updateBTStatus can reset it to 0.
            rn.bt_pairing_state = 1;
            rn.OnMediaUpdated(EventArgs.Empty);
        }

        public static void updateBTStatus(RemoteUnit rn, RNCommand rc)
        {
            // Re-encodes the text payload as UTF-8 and treats the first byte as a subcommand code,
            // with its value in the following bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(rc.data);
            byte mode = bytes[0];
            switch (mode)
            {
                // PAIRING STATUS
                case 0x01: // status, request
                case 0x07: // status, reply

                    mode = bytes[1];

                    //  response mode is in data[1]  
                    if (mode == 0x00 || mode == 0x02)
                    {
                        // A pairing status of 0 or 2 resets the pairing state and clears both
                        // media strings.
                        rn.bt_pairing_state = 0;
                        rn.media_artist = "";
                        rn.media_title = "";
                    }
                    break;
                case 0x04: // link back
                    rn.bt_link_back_enable = bytes[1] != 0x00;
                    break;
                case 0x06: // pin pair enable
                    rn.bt_pin_pair_enable = bytes[1] != 0x00;
                    break;
                case 0x30: // media play state
                    // The play state is read from the sixth byte, where character '1' (0x31) means
                    // playing.
                    rn.bt_playing = bytes[5] == 0x31;
                    break;
                case 0x02: // HFP enable request
                    break;
                case 0x03: // HFP enable reply
                    break;
                case 0x05: // link back enable reply
                    break;
            }
            rn.OnMediaUpdated(EventArgs.Empty);
        }

        public static void updatePreIndex(RemoteUnit rn, RNCommand rc)
        {
            // The whole payload is the active preset number.
            rn._preset_active = Convert.ToInt16(rc.data);
            rn.OnPresetUpdated(EventArgs.Empty);
        }

        //========================================================================
        // VAD
        public static void updateVADReleaseRamp(RemoteUnit rn, RNCommand rc)
        {
            // The whole payload is the release ramp value.
            rn._releaseRamp = Convert.ToInt16(rc.data);
            rn.OnVADUpdated(EventArgs.Empty);
        }
        public static void updateVADState(RemoteUnit rn, RNCommand rc)
        {
            rn.vad_state = Convert.ToInt16(rc.data);
            rn.OnVADUpdated(EventArgs.Empty);
        }

        public static void updateVADFilter(RemoteUnit rn, RNCommand rc)
        {
            // only Filter mode so single reply value
            rn._inFilters[0] = Convert.ToInt16(rc.data);
            // Filter mode uses only the first filter slot.
            rn.OnInputFilterUpdated(EventArgs.Empty);
        }

        public static void updateSetRoute(RemoteUnit rn, RNCommand rc)
        {
            
            try
            {
                
                // The payload is a 3-letter route tag followed by one new digit, which replaces
                // that tag's position in route. Example: route "0000" with reply "RRR1" gives idx
                // 4, pads to "00000", and stores "0000" + "1" = "00001". An unknown tag gives -1,
                // which makes Substring throw, and the reply is logged.
                string tag = rc.data.Substring(0, 3);
                string newval = rc.data.Substring(3, 1);
                int idx = tag2idx(tag);
                rn.route = rn.route.PadRight(idx + 1, '0'); // routes not yet known (no QR reply) show as off
                rn.route = rn.route.Substring(0, idx) + newval + rn.route.Substring(idx + 1);
                rn.OnRouteUpdated(EventArgs.Empty);
            }catch(Exception ex)
            {
                System.Console.WriteLine("SR reply " + rc.data + " not understood: " + ex.Message);
            }
        }

        public static void updateQueryRoute(RemoteUnit rn, RNCommand rc)
        {


            // QR replaces the whole route string, whose positions follow the tag2idx order.
            rn.route = rc.data;
            rn.OnRouteUpdated(EventArgs.Empty);
        }


        static void updateVOutOverrideLevels(RemoteUnit rn, RNCommand rc)
        {
            // Uses the same 6-character groups as updateQueryLevels, written into row VD_V_IDX of
            // _pre_out_lv. It raises the preset event rather than the VAD event.
            int items = rc.data.Length / 6;

            rn._m.DU.clearUnitFlag(rn, UNIT_FFLAG_H2O);

            for (int i = 0; i < items; i++)
            {
                rn._pre_out_lv[VD_V_IDX, i] = Convert.ToInt16(rc.data.Substring(3 + i * 6, 3));
            }
            rn.OnPresetUpdated(EventArgs.Empty);

        }

        static void updateVADThreshold(RemoteUnit rn, RNCommand rc)
        {
            // Only the first two characters are parsed as the threshold.
            rn.vad_energy_thresh = Convert.ToInt16(rc.data.Substring(0, 2));
            rn.OnVADUpdated(EventArgs.Empty);
        }

        static void updateVADReleaseTime(RemoteUnit rn, RNCommand rc)
        {
            rn.vad_release_time = Convert.ToInt16(rc.data);
            rn.OnVADUpdated(EventArgs.Empty);
        }

        static void updateVADPriorityChan(RemoteUnit rn, RNCommand rc)
        {

            // Only the first character is parsed as the priority channel.
            rn.vad_priority_chan = Convert.ToInt16(rc.data.Substring(0, 1));
            rn.OnVADUpdated(EventArgs.Empty);

        }

        static void updateVADMXOverride(RemoteUnit rn, RNCommand rc)
        {
            // Stores the payload text as sent, not as a number, in slot VD_V_IDX.
            rn._pre_mx_en[VD_V_IDX] = rc.data;

            rn.OnVADUpdated(EventArgs.Empty);            
        }

        static void updateVADOutOverride(RemoteUnit rn, RNCommand rc)
        {
            // Stores the payload text as sent, not as a number, in slot VD_V_IDX.
            rn._pre_out_en[VD_V_IDX] = rc.data;
            rn.OnVADUpdated(EventArgs.Empty);
        }

        static void updateVADMXLevels(RemoteUnit rn, RNCommand rc)
        {
            // The first character is the input. Unlike updateQueryMixLevels, no separator is
            // skipped, so groups start at offset 1. Example: "2" followed by 12 characters yields
            // 2 levels for input 2, read from offsets 3 and 9 of the remainder.
            int input = Convert.ToInt16(rc.data.Substring(0, 1));
            // get the levels
            string s = rc.data.Substring(1);

            int items = s.Length / 6;
            for (int i = 0; i < items; i++)
            {
                rn._pre_mx_level[VD_V_IDX, input, i] = Convert.ToInt16(s.Substring(3 + i * 6, 3));
            }
            
            rn.OnVADUpdated(EventArgs.Empty);
        }

        // ACK only replies
        static void ackcm(RemoteUnit rn, RNCommand rc)
        {


        }

        static void ackqml(RemoteUnit rn, RNCommand rc)
        {
            System.Console.WriteLine("ack qml");


        }

        /// <summary>
        /// Fail callback for NAK replies. It makes no change to the unit.
        /// </summary>
        static void killnak(RemoteUnit rn, RNCommand rc)
        {
        }
    }
}
