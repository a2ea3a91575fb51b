/*
 * Receives unit replies on UDP port 18700, ties each reply to the unit whose ip sent it, and hands
 * it to the token whose text starts the datagram. The Tokens table is filled through
 * pb_initialization. units is the dictionary that MainWindow fills, so a reply counts only after
 * discovery has set that unit's ip.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace WpfApp3
{
    public enum rnState_t { RN_CMD, RN_ACK, RN_NAK }

    public delegate void rnHandler(RemoteUnit rn, RNCommand rc);

    // one entry of the token table that pb_initialization fills
    public class rnToken
    {
        public string tok;
        public int len;
        public rnState_t _type;
        public rnHandler ack;
        public rnHandler fail;
        public rnHandler cmd;
        public int opt_len;
    }

    // a reply, less its token
    public class RNCommand
    {
        public byte[] raw_data;   // the bytes after the token, then one 0 byte
        public string data;       // those bytes as ASCII
        public int data_len;      // their count
    }

    // listens on UDP 18700 and hands each reply to the handler of its token
    public class PacketBridge
    {
        public List<rnToken> Tokens = new List<rnToken>();

        ConcurrentDictionary<string, RemoteUnit> units;
        ELRIVELDanteConsole.mdnsListener listener;

        public PacketBridge(ConcurrentDictionary<string, RemoteUnit> units)
        {
            this.units = units;
            this.listener = new ELRIVELDanteConsole.mdnsListener("0.0.0.0", 18700, true, "");
            this.listener.datagramReceived += this.received;
        }

        void received(byte[] datagram, IPEndPoint from)
        {
            string ip = from.Address.ToString();
            RemoteUnit r = null;
            foreach (RemoteUnit u in this.units.Values)
            {
                // The first unit with the sender's address wins; datagrams from unknown addresses
                // are dropped without signalling anyone.
                if (r == null && u.ip == ip) r = u;
            }
            if (r == null) return;

            rnToken t = null;
            foreach (rnToken z in this.Tokens)
            {
                // The longest matching token wins: with tokens "A" and "AB", the datagram "AB7"
                // goes to "AB" with data "7".
                if ((t == null || z.tok.Length > t.tok.Length) && startsWith(datagram, z.tok)) t = z;
            }
            // A datagram that matches no token returns before answered is set, so cmdQueue does
            // not treat it as an answer.
            if (t == null) return;

            int n = datagram.Length - t.tok.Length;
            RNCommand rc = new RNCommand();
            // One extra byte stays zero after the copied bytes.
            rc.raw_data = new byte[n + 1];
            Array.Copy(datagram, t.tok.Length, rc.raw_data, 0, n);
            rc.data = Encoding.ASCII.GetString(datagram, t.tok.Length, n);
            rc.data_len = n;

            // RN_NAK tokens go to fail; all others go to ack, or to cmd when ack is null.
            rnHandler h = t._type == rnState_t.RN_NAK ? t.fail : (t.ack ?? t.cmd);
            try
            {
                if (h != null) h(r, rc);
            }
            catch (Exception ex)
            {
                Console.WriteLine("reply " + t.tok + rc.data + " not understood: " + ex.Message);
            }
            // Set even when the handler threw, so the waiting command still counts as answered.
            r.answered.Set();
            r.OnTrafficUpdated("<", datagram);
        }

        static bool startsWith(byte[] data, string tok)
        {
            if (data.Length < tok.Length) return false;
            for (int i = 0; i < tok.Length; i++)
            {
                if (data[i] != (byte)tok[i]) return false;
            }
            return true;
        }
    }
}
