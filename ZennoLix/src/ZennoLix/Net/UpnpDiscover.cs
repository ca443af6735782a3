/*
 * Finds UPnP root devices by sending an SSDP M-SEARCH over UDP and collecting their description
 * documents. A discovery run (_discover) executes on the caller's thread through SyncDiscover or
 * on a new thread through AsyncDiscover. It clears earlier results and starts a background
 * receiver (_upnp_discover) that queues the LOCATION URL of each reply. The run then dequeues
 * these URLs, parses each new one with UpnpDeviceDescription.Parse and stores successes by URL.
 * Once the receiver has ended and the queue is empty, or Stop was called, it raises
 * UpdatePlayerStatusEvent. m_DiscoverLock keeps start calls from overlapping, and m_Lock guards
 * the device map and the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ZennoLix.Utility;

namespace ZennoLix.Net
{
    public class UpnpDiscover
    {
        public delegate void UpdatePlayerStatusHandler();
        /// <summary>
        /// Raised once at the end of each discovery run, on the thread that ran it. For
        /// AsyncDiscover that is the discovery thread, not the caller's.
        /// </summary>
        public event UpdatePlayerStatusHandler UpdatePlayerStatusEvent;
        /// <summary>
        /// Set only by Stop. Both the receive loop and the parse loop read it.
        /// </summary>
        private bool m_IsAbort;
        /// <summary>
        /// Thread of the latest AsyncDiscover run; null until the first one.
        /// </summary>
        private Thread m_AsyncDiscoverThread;
        /// <summary>
        /// LOCATION values waiting to be parsed. The same URL can be queued many times; the parse
        /// loop skips it once it is in the map.
        /// </summary>
        private Queue<string> m_ReceiveQueue = new Queue<string>();
        /// <summary>
        /// Keyed by the description URL as received, so one device reported under two URLs gets two
        /// entries.
        /// </summary>
        private Dictionary<string, UpnpDeviceDescription> m_DeviceMap = new Dictionary<string, UpnpDeviceDescription>();
        private object m_Lock = new object();
        private object m_DiscoverLock = new object();
        /// <summary>
        /// Where the M-SEARCH goes; null means the limited broadcast, the SSDP multicast group and
        /// every interface's subnet broadcast, all on port 1900.
        /// </summary>
        private IPEndPoint[] m_Targets;

        public UpnpDiscover()
        {
        }

        /// <summary>
        /// Sends the M-SEARCH to these endpoints only (e.g. a player's SSDP port on 127.0.0.1);
        /// null keeps the default targets.
        /// </summary>
        public UpnpDiscover(IPEndPoint[] targets)
        {
            m_Targets = targets;
        }
        
        /// <summary>
        /// Copies the values under m_Lock and wraps the copy, so devices found later do not appear
        /// in a list already returned.
        /// </summary>
        public ReadOnlyCollection<UpnpDeviceDescription> DeviceList
        {
            get
            {
                List<UpnpDeviceDescription> list;
                lock (m_Lock)
                {
                    list = new List<UpnpDeviceDescription>(m_DeviceMap.Values);
                }
                return new ReadOnlyCollection<UpnpDeviceDescription>(list);
            }
        }

        /// <summary>
        /// Returns the empty string when the queue is empty. The parse loop dequeues only after
        /// seeing Count &gt; 0.
        /// </summary>
        private string dequeue()
        {
            return accessQueue(string.Empty, true);
        }

        private void enqueue(string newDesc)
        {
            accessQueue(newDesc, false);
        }

        /// <summary>
        /// Single locked entry point for both directions. A write of null or "" is dropped, and a
        /// read from an empty queue returns "".
        /// </summary>
        private String accessQueue(String newDesc, Boolean isRead)
        {
            lock (m_Lock)
            {
                #region Dequeue
                if (isRead)
                {
                    if (m_ReceiveQueue.Count > 0)
                    {
                        return m_ReceiveQueue.Dequeue();
                    }
                }
                #endregion
                #region Enqueue
                else
                {
                    if (newDesc != null && newDesc.Length > 0)
                    {
                        m_ReceiveQueue.Enqueue(newDesc);
                    }
                }
                #endregion
            }
            return String.Empty;
        }

        /// <summary>
        /// False before the first AsyncDiscover and after its thread ends. A SyncDiscover run is
        /// never counted here.
        /// </summary>
        public bool IsAsyncDiscoverExecuting()
        {
            return m_AsyncDiscoverThread != null && m_AsyncDiscoverThread.IsAlive == true;
        }

        /// <summary>
        /// Sets the abort flag and polls every 100 ms until the AsyncDiscover thread has ended.
        /// With no such thread alive it returns right after setting the flag.
        /// </summary>
        public void Stop()
        {
            m_IsAbort = true;
            while (IsAsyncDiscoverExecuting())
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Runs a whole discovery on the calling thread and blocks until it ends. It returns at
        /// once without running if another start call holds m_DiscoverLock or an async run is
        /// alive. Holding the lock for the whole run turns concurrent start calls away.
        /// </summary>
        public void SyncDiscover(int period)
        {
            if (!Monitor.TryEnter(m_DiscoverLock))
            {
                return;
            }
            if (IsAsyncDiscoverExecuting())
            {
                // Released by hand because the try/finally below has not been entered yet.
                Monitor.Exit(m_DiscoverLock);
                return;
            }
            try
            {
                this._discover(period);
            }
            finally
            {
                Monitor.Exit(m_DiscoverLock);
            }
        }

        /// <summary>
        /// Returns false in the same cases where SyncDiscover declines, and true once the thread is
        /// running. The lock is held only while starting; after that, IsAsyncDiscoverExecuting
        /// turns later calls away.
        /// </summary>
        public bool AsyncDiscover(int period)
        {
            if (!Monitor.TryEnter(m_DiscoverLock))
            {
                return false;
            }
            if (IsAsyncDiscoverExecuting())
            {
                Monitor.Exit(m_DiscoverLock);
                return false;
            }
            try
            {
                m_AsyncDiscoverThread = new Thread(this._discover);
                m_AsyncDiscoverThread.Start(period);
                // Spins until the thread has started, so IsAsyncDiscoverExecuting is already true
                // once the lock is released, unless the discovery has already ended.
                do { } while ((m_AsyncDiscoverThread.ThreadState & ThreadState.Unstarted) != 0);

                return true;
            }
            finally
            {
                Monitor.Exit(m_DiscoverLock);
            }
        }

        /// <summary>
        /// period arrives boxed as an int, in seconds.
        /// </summary>
        private void _discover(object period)
        {
            // URLs that failed to parse during this run. The list is local, so every new run tries
            // them again.
            List<String> blockUrl = new List<String>();

            // Init Data
            m_ReceiveQueue.Clear();
            lock (m_Lock)
            {
                m_DeviceMap.Clear();
            }

            // Start worker thread
            Thread receive_worker = new Thread(this._upnp_discover);
            receive_worker.IsBackground = true;
            // Periods under 5 are raised to 5: a period of 3 listens for 5 seconds, while 10 stays
            // 10.
            receive_worker.Start((int)period < 5 ? 5 : (int)period);

            // Wait alive 
            do { } while ((receive_worker.ThreadState & ThreadState.Unstarted) != 0);

            // Parse response
            while (receive_worker.IsAlive || m_ReceiveQueue.Count > 0)
            {
                // After Stop, queued URLs are left unparsed. The loop only waits, in 200 ms steps,
                // for the receiver to see the flag and exit.
                if (m_IsAbort)
                {
                    if (!receive_worker.IsAlive)
                    {
                        break;
                    }
                    else
                    {
                        Thread.Sleep(200);
                    }
                }
                else if (m_ReceiveQueue.Count > 0)
                {
                    string desc_url = dequeue();
                    // A URL already in the map is dropped without another fetch.
                    if (!m_DeviceMap.ContainsKey(desc_url))
                    {
                        // Ignore mis-configuration device.
                        bool mis_configuration = false;
                        foreach (String item in blockUrl)
                        {
                            if (desc_url.Equals(item))
                            {
                                mis_configuration = true;
                                break;
                            }
                        }

                        if (!mis_configuration)
                        {
                            // Only URLs ending in "desc.xml", in any case, are fetched. For
                            // example ".../rootDesc.xml" passes but ".../description.xml" does
                            // not, and skipped URLs are not block-listed.
                            if (desc_url.EndsWith("desc.xml", StringComparison.OrdinalIgnoreCase))
                            {
                                Uri uri = null;
                                if (Uri.TryCreate(desc_url, UriKind.Absolute, out uri) &&
                                    !uri.Host.StartsWith("169.254.", StringComparison.Ordinal) &&
                                    !uri.Host.Equals("127.0.0.1", StringComparison.Ordinal))
                                {
                                    UpnpDeviceDescription udd = UpnpDeviceDescription.Parse(uri);
                                    if (udd == null)
                                    {
                                        // A failed parse of a URL whose path ends
                                        // (case-sensitively) in one of these three names is not
                                        // blocked, so a repeated reply is tried again within the
                                        // run. Any other failing URL is skipped for the rest of
                                        // this run.
                                        if (!(uri.AbsolutePath.EndsWith("/upnphost/desc.xml") ||
                                            uri.AbsolutePath.EndsWith("/xmpdesc.xml") ||
                                            uri.AbsolutePath.EndsWith("/nmpdesc.xml")))
                                        {
                                            // Preven... re-parse the invalid device again and again.
                                            blockUrl.Add(desc_url);
                                            Console.WriteLine("UpnpDiscover: Blocklist add: " + desc_url);
                                        }
                                    }
                                    else
                                    {
                                        lock (m_Lock)
                                        {
                                            // Add would throw on a duplicate key. The ContainsKey
                                            // test above means a URL reaches this point only once
                                            // per run.
                                            m_DeviceMap.Add(desc_url, udd);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Callback
            if (this.UpdatePlayerStatusEvent != null)
            {
                // Invoked whether the run finished normally or was stopped.
                this.UpdatePlayerStatusEvent.Invoke();
            }
        }

        /// <summary>
        /// Empties both the results and the pending URLs. A run still in progress keeps adding to
        /// them.
        /// </summary>
        public void Clear()
        {
            // Init Data
            lock (m_Lock)
            {
                m_DeviceMap.Clear();
            }
            m_ReceiveQueue.Clear();
        }

        /// <summary>
        /// Sends the search once, then reads replies until the given number of seconds has passed.
        /// It keeps reading past the deadline while datagrams are waiting and stops early once the
        /// abort flag is set.
        /// </summary>
        private void _upnp_discover(object seconds)
        {
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Needed for sending to the limited broadcast and subnet broadcast addresses.
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

                // SSDP search for root devices. MX:3 lets each device wait up to 3 seconds before
                // replying.
                string tempStr = "M-SEARCH * HTTP/1.1\r\n" +
                "HOST: 239.255.255.250:1900\r\n" +
                "ST:upnp:rootdevice\r\n" +
                "MAN:\"ssdp:discover\"\r\n" +
                "MX:3\r\n" +
                "\r\n";
                string ddtStr;
                byte[] tempBytes = Encoding.ASCII.GetBytes(tempStr);
                byte[] ddtBytes = new byte[4096];

                try
                {   // trick
                    // Any non-null array replaces the defaults entirely; an empty array sends
                    // nothing.
                    if (m_Targets != null)
                    {
                        foreach (IPEndPoint target in m_Targets)
                        {
                            s.SendTo(tempBytes, target);
                        }
                    }
                    else
                    {
                        s.SendTo(tempBytes, new System.Net.IPEndPoint(IPAddress.Broadcast, 1900));
                        s.SendTo(tempBytes, new System.Net.IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900));

                        IPAddress[] broadcasts = _get_subnet_broadcast_adddress();
                        foreach(IPAddress addr in broadcasts)
                        {
                            s.SendTo(tempBytes, new System.Net.IPEndPoint(addr, 1900));
                        }
                    }
                }
                catch (SocketException)
                {
                    // A failed send ends the receiver with nothing queued, so the run finishes
                    // with an empty device list.
                    return;
                }

                int maxSeconds = (int)seconds;
                DateTime now = DateTime.Now, later = now + new TimeSpan(0, 0, maxSeconds);
                // With seconds = 5, the loop reads for at least 5 seconds. After that it drains
                // any data still available, and the abort flag ends it at any time.
                while ((s.Available > 0 || now < later) && !m_IsAbort)
                {
                    if (s.Available > 0)
                    {
                        int i = 0;
                        try
                        {
                            i = s.Receive(ddtBytes);
                        }
                        catch (SocketException)
                        {
                            // A failed receive is skipped, and the loop goes on while data remains
                            // or time is left.
                            continue;
                        }
                        ddtStr = Encoding.UTF8.GetString(ddtBytes, 0, i);
                        // Only replies that mention upnp:rootdevice, in any case, are searched for
                        // a LOCATION header.
                        if (ddtStr.ToUpperInvariant().Contains("UPNP:ROOTDEVICE"))
                        {
                            // The pattern ignores case and needs a LOCATION
                            // header ended by CRLF; the captured value is trimmed before it is
                            // queued.
                            Match mt = Regex.Match(ddtStr, @"LOCATION:(.*)\r\n", RegexOptions.IgnoreCase);
                            if (mt.Success)
                            {
                                enqueue(mt.Groups[1].Value.Trim());
                            }
                        }
                    }
                    // Refreshed on every pass so the deadline test can end the loop.
                    now = DateTime.Now;
                }
            }
        }

        private static IPAddress[] _get_subnet_broadcast_adddress()
        {
            List<IPAddress> retval = new List<IPAddress>();
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation info in netInterface.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address != null && info.IPv4Mask != null)
                    {
                        uint ip = BitConverter.ToUInt32(info.Address.GetAddressBytes(), 0);
                        uint mask = BitConverter.ToUInt32(info.IPv4Mask.GetAddressBytes(), 0);
                        retval.Add(new IPAddress((long)(ip | (~mask))));   // broadcast address
                    }
                }
            }
            return retval.ToArray();
        }
    }
}
