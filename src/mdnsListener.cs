/*
 * Wraps one IPv4 UDP socket for mDNS discovery or plain datagram exchange. With listen set, the
 * constructor binds, starts a background receive thread and, given a service, sends one PTR
 * question for it. Replies are parsed as DNS messages, and their PTR, SRV, TXT and A records are
 * joined by name into mdnsDevice objects raised through deviceFound. With no service, each
 * datagram goes raw to datagramReceived. Both events fire on the receive thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ELRIVELDanteConsole
{
    // One device that an mDNS answer names for the service asked for
    public class mdnsDevice
    {
        public string service = "";
        public string instance = "";   // the instance label: the user-set Dante name
        public string host = "";       // the SRV target, e.g. "elrivel-rn31.local"
        public string ip = "";         // its A record
        public Dictionary<string, string> txt = new Dictionary<string, string>();
    }

    // A UDP endpoint. With listen it binds port (joining ip when that is a multicast group) and reports
    // what it receives: the instances of service found in mDNS answers, or, with no service, each datagram.
    public class mdnsListener : IDisposable
    {
        public event Action<mdnsDevice> deviceFound;
        public event Action<byte[], IPEndPoint> datagramReceived;

        string service;
        UdpClient client;
        Thread listener;
        bool closed;

        public mdnsListener(string ip, int port, bool listen, string service)
        {
            this.service = service;
            this.client = new UdpClient(AddressFamily.InterNetwork);
            this.client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // Without listen, nothing is bound and no thread runs. sendBytes still works, and the
            // first Send binds a local port.
            if (!listen) return;

            IPAddress addr = IPAddress.Parse(ip);
            // IPv4 multicast groups have a first octet from 224 to 239, whose top four bits are
            // 1110; e.g. 239 & 0xF0 = 0xE0.
            bool multicast = (addr.GetAddressBytes()[0] & 0xF0) == 0xE0;
            this.client.Client.Bind(new IPEndPoint(multicast ? IPAddress.Any : addr, port));
            if (multicast) this.client.JoinMulticastGroup(addr);

            this.listener = new Thread(receive) { IsBackground = true };
            this.listener.Start();
            // The question is sent only after the thread is running, to the same ip and port the
            // socket listens on, so early answers are not missed.
            if (!string.IsNullOrEmpty(service)) sendBytes(ptrQuery(service), ip, port);
        }

        public void sendBytes(byte[] data, string ip, int port)
        {
            this.client.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(ip), port));
        }

        void receive()
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try
                {
                    data = this.client.Receive(ref from);
                }
                catch (Exception)
                {
                    // Dispose sets closed before closing the socket, so the exception that wakes
                    // the blocked Receive ends the loop. Any other failure is retried.
                    if (this.closed) return;
                    continue;   // e.g. an ICMP port unreachable from an earlier send
                }
                if (string.IsNullOrEmpty(this.service))
                {
                    datagramReceived?.Invoke(data, from);
                }
                else
                {
                    try
                    {
                        // Devices are raised only after the whole datagram has parsed. A handler
                        // that throws skips the remaining devices from that datagram.
                        foreach (mdnsDevice d in parseAnswer(data)) deviceFound?.Invoke(d);
                    }
                    catch (Exception)
                    {
                        // not a well-formed DNS message, or a handler failed: keep listening
                    }
                }
            }
        }

        // header (id 0, flags 0, one question), the service name, type PTR, class IN
        static byte[] ptrQuery(string name)
        {
            List<byte> q = new List<byte> { 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
            // Each dot-separated label becomes a length byte followed by its UTF-8 bytes; e.g.
            // "_http._tcp.local" becomes 5 "_http" 4 "_tcp" 5 "local", and the 0 added later ends
            // it.
            foreach (string label in name.Split('.'))
            {
                byte[] l = Encoding.UTF8.GetBytes(label);
                q.Add((byte)l.Length);
                q.AddRange(l);
            }
            q.AddRange(new byte[] { 0, 0x00, 0x0C, 0x00, 0x01 });
            return q.ToArray();
        }

        // a name at pos (labels, or a pointer to the rest of it); pos moves past it in the record
        static string readName(byte[] b, ref int pos)
        {
            List<string> labels = new List<string>();
            int p = pos;
            // Once a pointer is followed, pos stays just past that pointer, because the rest of
            // the name lies elsewhere in the message.
            bool jumped = false;
            for (int jumps = 0; ; )
            {
                int len = b[p];
                if (len == 0)
                {
                    if (!jumped) pos = p + 1;
                    break;
                }
                // A length byte with its top two bits set is a compression pointer whose low 14
                // bits are an offset from the message start; e.g. C0 0C points to offset 12.
                if ((len & 0xC0) == 0xC0)
                {
                    if (!jumped) pos = p + 2;
                    jumped = true;
                    // More than 64 pointers is taken as a loop and throws, as does any read past
                    // the array; receive catches both.
                    if (++jumps > 64) throw new FormatException();
                    p = ((len & 0x3F) << 8) | b[p + 1];
                    continue;
                }
                labels.Add(Encoding.UTF8.GetString(b, p + 1, len));
                p += len + 1;
            }
            return string.Join(".", labels);
        }

        // the instances of service that the answers, authority and additional records name
        List<mdnsDevice> parseAnswer(byte[] b)
        {
            Dictionary<string, string> srv = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, Dictionary<string, string>> txt = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> a = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            List<string> instances = new List<string>();
            string suffix = "." + this.service;

            int qd = (b[4] << 8) | b[5];
            // Answer, authority and additional counts are summed because the three sections share
            // one record format and follow one another.
            int rr = ((b[6] << 8) | b[7]) + ((b[8] << 8) | b[9]) + ((b[10] << 8) | b[11]);
            int pos = 12;
            for (int i = 0; i < qd; i++)
            {
                readName(b, ref pos);
                pos += 4;
            }
            for (int i = 0; i < rr; i++)
            {
                string name = readName(b, ref pos);
                int type = (b[pos] << 8) | b[pos + 1];
                // After the name come type (2 bytes), class (2) and TTL (4), so the data length
                // sits at pos + 8 and the data starts at pos + 10.
                int rdlen = (b[pos + 8] << 8) | b[pos + 9];
                int rd = pos + 10;
                // pos moves past the data before the type is checked, so records of other types
                // are skipped. A length running past the end throws.
                pos = rd + rdlen;
                if (pos > b.Length) throw new FormatException();

                // Type 12 is PTR. For the service asked about, its data names an instance, which
                // is kept once, ignoring case.
                if (type == 12 && string.Equals(name, this.service, StringComparison.OrdinalIgnoreCase))
                {
                    int p = rd;
                    string inst = readName(b, ref p);
                    if (!instances.Contains(inst, StringComparer.OrdinalIgnoreCase)) instances.Add(inst);
                }
                else if (type == 33)
                {
                    // Type 33 is SRV: priority, weight and port take 6 bytes before the target
                    // host, and the port is not kept. An owner name ending in the service also
                    // adds an instance.
                    int p = rd + 6;
                    srv[name] = readName(b, ref p);
                    if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) && !instances.Contains(name, StringComparer.OrdinalIgnoreCase)) instances.Add(name);
                }
                else if (type == 16)
                {
                    Dictionary<string, string> pairs = new Dictionary<string, string>();
                    // Type 16 is TXT: a run of length-prefixed strings, each split at its first
                    // '=', so "a=1=2" maps a to "1=2". A string without '=' maps to "".
                    for (int p = rd; p < pos; p += b[p] + 1)
                    {
                        string s = Encoding.UTF8.GetString(b, p + 1, b[p]);
                        if (s.Length == 0) continue;
                        int eq = s.IndexOf('=');
                        if (eq < 0) pairs[s] = "";
                        else pairs[s.Substring(0, eq)] = s.Substring(eq + 1);
                    }
                    txt[name] = pairs;
                }
                else if (type == 1 && rdlen == 4)
                {
                    a[name] = new IPAddress(new byte[] { b[rd], b[rd + 1], b[rd + 2], b[rd + 3] }).ToString();
                }
            }

            List<mdnsDevice> found = new List<mdnsDevice>();
            foreach (string inst in instances)
            {
                // An instance needs an SRV in the same message. Its ip and txt stay empty when
                // that message carries no A record for the SRV target, or no TXT for the instance.
                if (!srv.ContainsKey(inst) || !inst.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) continue;
                mdnsDevice d = new mdnsDevice();
                d.service = this.service;
                // E.g. "Studio._http._tcp.local" with service "_http._tcp.local" gives instance
                // "Studio".
                d.instance = inst.Substring(0, inst.Length - suffix.Length);
                d.host = srv[inst];
                if (a.ContainsKey(d.host)) d.ip = a[d.host];
                if (txt.ContainsKey(inst)) d.txt = txt[inst];
                found.Add(d);
            }
            return found;
        }

        public void Dispose()
        {
            this.closed = true;
            this.client.Close();
        }
    }
}
