/*
 * Checks danteUtils.getDanteChannels in two cases. First, a local UDP responder answers its two
 * channel queries. Second, a port has no listener, and the call must return within five seconds
 * with every name empty and inChans 0.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DanteUtilities;
using Xunit;

namespace WpfApp3.Tests
{
    public class DanteUtilsTests
    {
        // an ARC reply: the request's header, result, count, then records (channel, then record offset / string
        // pairs); the strings follow the records and each pointer gives its absolute offset
        static byte[] Reply(byte[] req, int result, int recSize, params object[][] recs)
        {
            // Bytes 0-7 are copied from the request; the result goes to bytes 8-9, the record
            // count to byte 11, records start at 12, and each channel number sits at rec+1.
            byte[] b = new byte[512];
            Array.Copy(req, b, 8);
            b[8] = (byte)(result >> 8);
            b[9] = (byte)result;
            b[11] = (byte)recs.Length;
            // Strings start right after the records: with three 20-byte records the first string
            // is at 72, and "Out1" plus its zero byte moves the next string to 77.
            int str = 12 + recs.Length * recSize;
            for (int i = 0; i < recs.Length; i++)
            {
                int rec = 12 + i * recSize;
                b[rec + 1] = (byte)(int)recs[i][0];
                for (int k = 1; k < recs[i].Length; k += 2)
                {
                    int off = rec + (int)recs[i][k];
                    string s = (string)recs[i][k + 1];
                    b[off] = (byte)(str >> 8);
                    b[off + 1] = (byte)str;
                    Encoding.ASCII.GetBytes(s).CopyTo(b, str);
                    str += s.Length + 1;
                }
            }
            // The total length goes in bytes 2-3, and the buffer is cut to that length.
            b[2] = (byte)(str >> 8);
            b[3] = (byte)str;
            return b.AsSpan(0, str).ToArray();
        }

        [Fact]
        public void ChannelQueryFillsNamesAndSubscriptionsOrLeavesThemEmpty()
        {
            danteUtils du = new danteUtils();
            using (UdpClient arc = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                arc.Client.ReceiveTimeout = 3000;
                Thread responder = new Thread(() =>
                {
                    try
                    {
                        // The responder answers two queries; a request that fails the checks is
                        // skipped but still counts toward the two.
                        for (int n = 0; n < 2; n++)
                        {
                            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                            byte[] req = arc.Receive(ref from);
                            // 0x27FF, length 16, args 0x0001, first channel 1, 0x0000
                            if (req.Length != 16 || req[0] != 0x27 || req[1] != 0xFF || req[3] != 16 || req[11] != 1 || req[13] != 1) continue;
                            // When byte 6 is 0x30, the reply has 20-byte records with result
                            // 0x8112; any other query gets the 8-byte records.
                            byte[] rep = req[6] == 0x30
                                ? Reply(req, 0x8112, 20,
                                    new object[] { 1, 6, "Out1", 8, "Console", 10, "MicIn" },
                                    new object[] { 2, 10, "Aux" },
                                    new object[] { 3, 6, "Tx3", 8, ".", 10, "Loop" })
                                : Reply(req, 0x0001, 8,
                                    new object[] { 1, 6, "Tx1" },
                                    new object[] { 2, 6, "Tx2" });
                            arc.Send(rep, rep.Length, from);
                        }
                    }
                    catch (SocketException)
                    {
                    }
                });
                responder.Start();

                RemoteUnit r = new RemoteUnit { ip = "127.0.0.1", userSuppliedName = "Stage-Left" };
                du.getDanteChannels(r, ((IPEndPoint)arc.Client.LocalEndPoint).Port);
                responder.Join(5000);

                // The names come from the pointer at offset 10 of each 20-byte record; slots
                // without a record stay empty.
                Assert.Equal(new[] { "MicIn", "Aux", "Loop", "" }, r.outNames[0..4]);
                // The strings at offsets 6 and 8 are joined as channel@device; a device of "."
                // becomes the unit's userSuppliedName, and a record with neither pointer gives "".
                Assert.Equal(new[] { "Out1@Console", "", "Tx3@Stage-Left", "" }, r.receiverMaps[0..4]);
                Assert.Equal(new[] { "Tx1", "Tx2", "" }, r.inNames[0..3]);
                Assert.Equal(3, r.inChans);
            }

            int silent;
            // Disposing the probe leaves a loopback port with no listener, so the second query
            // gets no reply.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0))) silent = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            RemoteUnit none = new RemoteUnit { ip = "127.0.0.1" };
            Stopwatch sw = Stopwatch.StartNew();
            du.getDanteChannels(none, silent);
            Assert.True(sw.ElapsedMilliseconds < 5000);
            Assert.All(none.outNames, s => Assert.Equal("", s));
            Assert.All(none.inNames, s => Assert.Equal("", s));
            Assert.Equal(0, none.inChans);
        }
    }
}
