/*
 * Runs a firmware update of a unit over UDP with framed bootloader commands. sendCommand sends one
 * step of commandSequence, and each reply that matches the step at commandIndex is handled in
 * received, which moves on to the next step. The PROGRAM_FLASH step reads the HEX records of
 * strFileName and sends them one at a time, and each record waits for its reply before sendRecord
 * sends the next. buildFrame wraps every frame with an escaped CRC-16, and unescape strips
 * replies. Progress goes to flashTrace of _me through updateFlashThingy, and every send uses one
 * listener that is created on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using ELRIVELDanteConsole;

namespace WpfApp3
{
    // Microchip AN1388 bootloader over UDP 6234: READ_BOOT_INFO, ERASE_FLASH, PROGRAM_FLASH (one HEX record a frame), JMP_TO_APP.
    public class picBootloader
    {
        public const byte READ_BOOT_INFO = 0x01;
        public const byte ERASE_FLASH = 0x02;
        public const byte PROGRAM_FLASH = 0x03;
        public const byte JMP_TO_APP = 0x05;
        const int BOOT_PORT = 6234;

        const byte SOH = 0x01;
        const byte EOT = 0x04;
        const byte DLE = 0x10;

        public string strFileName = "";
        public ControlUpdate _me;
        public RemoteUnit _r;
        public uint commandIndex;
        /// <summary>
        /// The update runs in this order; commandIndex points into it, and received drops any reply
        /// whose command byte differs from the entry at commandIndex.
        /// </summary>
        public byte[] commandSequence = { READ_BOOT_INFO, ERASE_FLASH, PROGRAM_FLASH, JMP_TO_APP };

        List<byte[]> records = new List<byte[]>();
        int recordIndex;
        RemoteUnit target;
        mdnsListener link;

        public string openFile()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Firmware (*.hex)|*.hex";
            if (dlg.ShowDialog() == true)
            {
                return dlg.FileName;
            }
            // On cancel the previous strFileName is returned; a chosen path is returned but not
            // stored in strFileName.
            return this.strFileName;
        }

        public void sendCommand(byte cmd)
        {
            // The target is chosen again on every command, with _r taking precedence over the unit
            // of _me.
            this.target = this._r != null ? this._r : this._me._r;
            if (cmd == PROGRAM_FLASH)
            {
                try
                {
                    // A missing file or a bad hex line throws here; the message is shown, no
                    // record is sent and commandIndex stays at the PROGRAM_FLASH step.
                    this.records = readHexFile(this.strFileName);
                }
                catch (Exception ex)
                {
                    updateFlashThingy(ex.Message, true);
                    return;
                }
                this.recordIndex = 0;
                updateFlashThingy("Programming " + this.records.Count + " records", true);
                sendRecord();
                return;
            }
            updateFlashThingy(cmd == READ_BOOT_INFO ? "Reading boot info" : cmd == ERASE_FLASH ? "Erasing flash" : "Jumping to application", true);
            // These commands carry no payload; for JMP_TO_APP, Done is reported right after the
            // send, without waiting for a reply.
            send(buildFrame(cmd, new byte[0]));
            if (cmd == JMP_TO_APP)
            {
                updateFlashThingy("Done", true);
            }
        }

        void sendRecord()
        {
            // recordIndex moves only when received gets a PROGRAM_FLASH reply, so records go out
            // one per acknowledgement.
            if (this.recordIndex < this.records.Count)
            {
                send(buildFrame(PROGRAM_FLASH, this.records[this.recordIndex]));
                return;
            }
            updateFlashThingy("", true);
            // Once every record is acknowledged, the sequence moves to the step after
            // PROGRAM_FLASH.
            this.commandIndex++;
            sendCommand(this.commandSequence[this.commandIndex]);
        }

        void send(byte[] frame)
        {
            if (this.link == null)
            {
                // Created on the first send and kept, so every reply during the update reaches
                // received.
                this.link = new mdnsListener("0.0.0.0", 0, true, "");
                this.link.datagramReceived += received;
            }
            this.link.sendBytes(frame, this.target.ip, BOOT_PORT);
        }

        void received(byte[] data, IPEndPoint from)
        {
            // A datagram shorter than two bytes or not starting with SOH gives an empty body and
            // is dropped.
            byte[] body = data.Length > 1 && data[0] == SOH ? unescape(data) : new byte[0];
            if (body.Length == 0 || this.commandIndex >= this.commandSequence.Length || body[0] != this.commandSequence[this.commandIndex])
            {
                return;
            }
            if (body[0] == READ_BOOT_INFO && body.Length > 2)
            {
                // The two bytes after the command are shown as major.minor: a body of 01 02 05
                // shows Bootloader version 2.5.
                updateFlashThingy("Bootloader version " + body[1] + "." + body[2], true);
            }
            if (body[0] == PROGRAM_FLASH)
            {
                this.recordIndex++;
                // Dots appear on one line, one per 100 acknowledged records: 250 records give a
                // dot at 100 and another at 200.
                if (this.recordIndex % 100 == 0)
                {
                    updateFlashThingy(".", false);
                }
                sendRecord();
                return;
            }
            this.commandIndex++;
            sendCommand(this.commandSequence[this.commandIndex]);
        }

        public void updateFlashThingy(string text, bool newline)
        {
            ControlUpdate me = this._me;
            if (me == null)
            {
                return;
            }
            // BeginInvoke queues the append on the control's dispatcher, so the method returns
            // without waiting and can be called from another thread; me is captured first so the
            // queued append uses this control.
            me.Dispatcher.BeginInvoke((Action)(() =>
            {
                me.flashTrace.AppendText(newline ? text + Environment.NewLine : text);
                me.flashTrace.ScrollToEnd();
            }));
        }

        // SOH, then command + payload + CRC-16/XMODEM (low byte first) with DLE before each SOH/EOT/DLE, then EOT
        public static byte[] buildFrame(byte cmd, byte[] payload)
        {
            byte[] body = new byte[payload.Length + 3];
            body[0] = cmd;
            Array.Copy(payload, 0, body, 1, payload.Length);
            // The CRC covers only the command and payload, not the two slots after them:
            // READ_BOOT_INFO with no payload gives 0x1021, stored as 21 10.
            UInt16 crc = crc16(body, payload.Length + 1);
            body[payload.Length + 1] = (byte)(crc & 0xFF);
            body[payload.Length + 2] = (byte)(crc >> 8);

            List<byte> frame = new List<byte>();
            frame.Add(SOH);
            foreach (byte b in body)
            {
                // The CRC bytes are escaped too, so 21 10 goes out as 21 10 10.
                if (b == SOH || b == EOT || b == DLE)
                {
                    frame.Add(DLE);
                }
                frame.Add(b);
            }
            frame.Add(EOT);
            return frame.ToArray();
        }

        static UInt16 crc16(byte[] data, int len)
        {
            UInt16 crc = 0;
            for (int i = 0; i < len; i++)
            {
                // The CRC uses poly 0x1021, initial value 0, most significant bit first. A single
                // byte 01 gives 0x0100, which reaches 0x8000 after seven shifts; the eighth shift
                // drops that bit and the XOR leaves 0x1021.
                crc ^= (UInt16)(data[i] << 8);
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 0x8000) != 0 ? (UInt16)((crc << 1) ^ 0x1021) : (UInt16)(crc << 1);
                }
            }
            return crc;
        }

        // ":10010000214601360121470136007EFE09D2190140" -> its bytes: count, address hi, address lo, type, data, checksum
        public static byte[] hexRecord(string line)
        {
            // Trim removes the trailing CR/LF and Substring(1) the colon; Convert.FromHexString
            // throws FormatException on an odd length or a non-hex digit.
            return Convert.FromHexString(line.Trim().Substring(1));
        }

        static List<byte[]> readHexFile(string fileName)
        {
            List<byte[]> recs = new List<byte[]>();
            foreach (string line in File.ReadAllLines(fileName))
            {
                // Lines without a leading colon, blank ones included, are skipped; each record
                // stays whole, from count to checksum, as one PROGRAM_FLASH payload.
                if (line.StartsWith(":"))
                {
                    recs.Add(hexRecord(line));
                }
            }
            return recs;
        }

        // the body of a reply frame, without SOH, DLEs and EOT
        static byte[] unescape(byte[] data)
        {
            List<byte> body = new List<byte>();
            // Reading starts after SOH and stops at the first unescaped EOT or at the end of the
            // data.
            for (int i = 1; i < data.Length && data[i] != EOT; i++)
            {
                if (data[i] == DLE)
                {
                    // A DLE makes the next byte literal; a DLE as the very last byte adds nothing
                    // because of the bound check below.
                    i++;
                }
                if (i < data.Length)
                {
                    body.Add(data[i]);
                }
            }
            return body.ToArray();
        }
    }
}
