using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace WpfApp3.Tests
{
    /// <summary>
    /// This test shares a collection with the bridge tests, so xUnit does not run them in parallel
    /// on port 18700.
    /// </summary>
    [Collection("port18700")]
    public class CmdQueueTests
    {
        const ulong T1 = UnitDisplayPanel.UNITFLAG_TIMEOUT1;
        const ulong T2 = UnitDisplayPanel.UNITFLAG_TIMEOUT2;

        [Fact]
        public void CommandRoundTrip()
        {
            List<string> log = new List<string>();
            RemoteUnit r = Bridge18700.unit("127.0.0.2", log);
            using (UdpClient unit = new UdpClient(AddressFamily.InterNetwork))
            {
                unit.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                unit.Client.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 18700));
                unit.Client.ReceiveTimeout = 5000;
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                bool done = false;
                cmdQueue q = new cmdQueue();

                q.add2Q(r, "QP", 3, 0, () => done = true);
                Assert.Equal("QP", Encoding.ASCII.GetString(unit.Receive(ref from)));
                // The same command arrives a second time before any reply, and TIMEOUT1 is set.
                Assert.Equal("QP", Encoding.ASCII.GetString(unit.Receive(ref from)));
                Assert.Equal(T1, r.unitFlags & T1);
                unit.Send(Encoding.ASCII.GetBytes("QP0:1"), 5, "127.0.0.1", 18700);
                Bridge18700.until(() => done);
                Assert.Equal(1, r._p[0]);
                Assert.Equal(0UL, r.unitFlags & (T1 | T2));

                q.add2Q(r, new byte[] { 0x43, 0x4D, 0x01, 0x02 });
                Assert.Equal(new byte[] { 0x43, 0x4D, 0x01, 0x02 }, unit.Receive(ref from));
                // No reply is sent to the byte command, so TIMEOUT2 must be set before the next
                // command goes out.
                Bridge18700.until(() => (r.unitFlags & T2) != 0);
                q.add2Q(r, "MP");
                Assert.Equal("MP", Encoding.ASCII.GetString(unit.Receive(ref from)));
                unit.Send(Encoding.ASCII.GetBytes("MP2"), 3, "127.0.0.1", 18700);
                Bridge18700.until(() => (r.unitFlags & T2) == 0);
                Assert.Equal(2, r._preset_active);

                // a unit with no address yet: the send fails, and that counts as no answer
                RemoteUnit noIp = new RemoteUnit();
                q.add2Q(noIp, "QC");
                Bridge18700.until(() => (noIp.unitFlags & T2) != 0);
                lock (log)
                {
                    Assert.Contains("> QP", log);
                    Assert.Contains("< QP0:1", log);
                }
            }
        }
    }
}
