/*
 * Sends all unit commands one at a time from a single background thread. add2Q only enqueues; the
 * worker sends each entry by UDP to the unit's ip on port 18700 and waits for PacketBridge to
 * signal a reply. Entries run strictly in order, so a unit that does not answer delays every later
 * command by its tries times 300 ms, plus its delay.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WpfApp3
{
    // sends the queued commands one at a time, each until the unit answers or its tries run out
    public class cmdQueue
    {
        const int ANSWER_WAIT_MS = 300;

        class qEntry
        {
            public RemoteUnit r;
            public byte[] cmd;
            public int tries;
            public int delay;
            public Action done;
        }

        BlockingCollection<qEntry> q = new BlockingCollection<qEntry>();
        UdpClient client = new UdpClient(AddressFamily.InterNetwork);
        DanteUtilities.danteUtils DU = new DanteUtilities.danteUtils();

        public cmdQueue()
        {
            Thread worker = new Thread(this.work) { IsBackground = true };
            worker.Start();
        }

        public void add2Q(RemoteUnit r, string cmd, int tries = 1, int delay = 0, Action done = null)
        {
            // ASCII encoding turns any non-ASCII character into '?'.
            this.q.Add(new qEntry { r = r, cmd = Encoding.ASCII.GetBytes(cmd), tries = tries, delay = delay, done = done });
        }

        public void add2Q(RemoteUnit r, byte[] cmd, int tries = 1, int delay = 0)
        {
            this.q.Add(new qEntry { r = r, cmd = cmd, tries = tries, delay = delay });
        }

        void work()
        {
            foreach (qEntry c in this.q.GetConsumingEnumerable())
            {
                bool ok = false;
                try
                {
                    // With tries 0 nothing is sent and the entry goes straight to TIMEOUT2; with 8
                    // tries the worker waits at most 2.4 s.
                    for (int i = 0; i < c.tries && !ok; i++)
                    {
                        // Reset drops a signal left by an earlier reply, so that signal cannot
                        // count as the answer to this send.
                        c.r.answered.Reset();
                        c.r.OnTrafficUpdated(">", c.cmd);
                        this.client.Send(c.cmd, c.cmd.Length, new IPEndPoint(IPAddress.Parse(c.r.ip), 18700));
                        ok = c.r.answered.WaitOne(ANSWER_WAIT_MS);
                        // TIMEOUT1 marks a missed try; it stays set until a later success clears
                        // it.
                        if (!ok) this.DU.setUnitFlag(c.r, UnitDisplayPanel.UNITFLAG_TIMEOUT1);
                    }
                    if (ok)
                    {
                        this.DU.clearUnitFlag(c.r, UnitDisplayPanel.UNITFLAG_TIMEOUT1 | UnitDisplayPanel.UNITFLAG_TIMEOUT2);
                        // done runs on the worker thread. An exception from it lands in the catch
                        // while ok is true, so no flag is set.
                        if (c.done != null) c.done();
                    }
                    else
                    {
                        this.DU.setUnitFlag(c.r, UnitDisplayPanel.UNITFLAG_TIMEOUT2);
                    }
                }
                catch (Exception)
                {
                    // a send that fails (no address yet, a socket error) is a try the unit never answered
                    if (!ok) this.DU.setUnitFlag(c.r, UnitDisplayPanel.UNITFLAG_TIMEOUT1 | UnitDisplayPanel.UNITFLAG_TIMEOUT2);
                }
                // The delay follows every entry, answered or not, and holds up the whole queue.
                Thread.Sleep(c.delay);
            }
        }
    }
}
