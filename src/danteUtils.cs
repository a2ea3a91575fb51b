/*
 * Gathers the byte-order helpers, the flag bits kept in RemoteUnit.unitFlags, and a channel-name
 * query sent over UDP to port 4440 of a unit. getDanteChannels sends two requests over one socket
 * and reads a count and fixed-size records from each reply. It follows 16-bit offsets inside the
 * reply to zero-terminated names. Any exception, including a receive timeout, ends the query and
 * leaves everything not yet filled as it was.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using WpfApp3;

namespace DanteUtilities
{
    // Big-endian field access, the unit flags, and the Dante ARC channel query (UDP 4440)
    public class danteUtils
    {
        const int ARC_TIMEOUT_MS = 1000;

        public int danteGet16bitInt(int idx, byte[] b)
        {
            // High byte first: bytes 12 34 at idx give 0x1234, which is 4660.
            return (b[idx] << 8) | b[idx + 1];
        }

        public int danteGetByte(int idx, byte[] b)
        {
            return b[idx];
        }

        public void danteSet16bitInt(int idx, byte[] b, UInt16 v)
        {
            b[idx] = (byte)(v >> 8);
            b[idx + 1] = (byte)v;
        }

        public void danteSetString(int idx, byte[] b, byte[] s)
        {
            // No terminator is written, and b must have room for all of s at idx.
            Array.Copy(s, 0, b, idx, s.Length);
        }

        public string danteGet32toString(int idx, byte[] b)
        {
            // The value is read as unsigned, so bytes FF FF FF FF give "4294967295" rather than a
            // negative number.
            UInt32 v = ((UInt32)b[idx] << 24) | ((UInt32)b[idx + 1] << 16) | ((UInt32)b[idx + 2] << 8) | b[idx + 3];
            return v.ToString();
        }

        public void setUnitFlag(RemoteUnit r, UInt64 f)
        {
            r.unitFlags |= f;
        }

        public void clearUnitFlag(RemoteUnit r, UInt64 f)
        {
            r.unitFlags &= ~f;
        }

        public bool checkUnitFlag(RemoteUnit r, UInt64 f)
        {
            // All bits of f must be set: for TIMEOUT1|TIMEOUT2 both are needed, and an f of 0 is
            // always true.
            return (r.unitFlags & f) == f;
        }

        // The first page of the rx list (0x3000) and of the tx list (0x2000) of the unit's Dante device
        public void getDanteChannels(RemoteUnit r, int port = 4440)
        {
            try
            {
                using (UdpClient client = new UdpClient(AddressFamily.InterNetwork))
                {
                    // Receive throws after 1 s without data; when that happens in the first query,
                    // the second query is never sent.
                    client.Client.ReceiveTimeout = ARC_TIMEOUT_MS;
                    IPEndPoint ep = new IPEndPoint(IPAddress.Parse(r.ip), port);

                    byte[] rx = arcQuery(client, ep, 0x3000, 1);
                    if (rx != null)
                    {
                        int count = rx[11];
                        for (int i = 0; i < count; i++)
                        {
                            // Receive records are 20 bytes long from offset 12, channel number
                            // first and 1-based; for example, record 2 starts at 52. The offsets
                            // at +6, +8 and +10 point at the sending channel, the sending device
                            // and this channel's own name.
                            int rec = 12 + i * 20;
                            int ch = danteGet16bitInt(rec, rx) - 1;
                            if (ch < 0 || ch >= r.outNames.Length) continue;
                            string txChan = arcString(rx, danteGet16bitInt(rec + 6, rx));
                            string txDev = arcString(rx, danteGet16bitInt(rec + 8, rx));
                            // "." as the device name stands for the unit itself and is replaced by
                            // its instance name.
                            if (txDev == ".") txDev = r.userSuppliedName;
                            r.outNames[ch] = arcString(rx, danteGet16bitInt(rec + 10, rx));
                            // Example: sending channel "01" on device "mixer" gives "01@mixer"; if
                            // either part is missing the map is left empty.
                            r.receiverMaps[ch] = (txChan == "" || txDev == "") ? "" : txChan + "@" + txDev;
                        }
                        if (r.inChans == 0) r.inChans = (UInt16)count;
                    }

                    byte[] tx = arcQuery(client, ep, 0x2000, 2);
                    if (tx != null)
                    {
                        int count = tx[11];
                        for (int i = 0; i < count; i++)
                        {
                            // Transmit records are 8 bytes long, with the name offset at +6.
                            int rec = 12 + i * 8;
                            int ch = danteGet16bitInt(rec, tx) - 1;
                            if (ch < 0 || ch >= r.inNames.Length) continue;
                            r.inNames[ch] = arcString(tx, danteGet16bitInt(rec + 6, tx));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // no answer: what was not filled stays empty
            }
        }

        // one request, its reply (same transaction id), or null when the result is not ok
        byte[] arcQuery(UdpClient client, IPEndPoint ep, UInt16 opcode, UInt16 txid)
        {
            byte[] req = new byte[16];
            // Request fields, big-endian: a fixed value at 0, the total length 16 at 2, the
            // transaction id at 4, the opcode at 6, then values at 10 and 12; bytes 8, 9, 14 and
            // 15 stay zero.
            danteSet16bitInt(0, req, 0x27FF);
            danteSet16bitInt(2, req, (UInt16)req.Length);
            danteSet16bitInt(4, req, txid);
            danteSet16bitInt(6, req, opcode);
            danteSet16bitInt(10, req, 0x0001);
            danteSet16bitInt(12, req, 1);
            client.Send(req, req.Length, ep);

            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            byte[] reply;
            do
            {
                reply = client.Receive(ref from);
            }
            while (reply.Length < 12 || danteGet16bitInt(4, reply) != txid);

            int result = danteGet16bitInt(8, reply);
            // Only the result codes 0x0001 and 0x8112 count as success.
            return (result == 0x0001 || result == 0x8112) ? reply : null;
        }

        static string arcString(byte[] b, int ptr)
        {
            // An offset of 0 means no string.
            if (ptr == 0) return "";
            int end = Array.IndexOf(b, (byte)0, ptr);
            if (end < 0) end = b.Length;
            return Encoding.UTF8.GetString(b, ptr, end - ptr);
        }
    }
}
