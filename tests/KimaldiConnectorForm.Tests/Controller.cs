using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DeviceConnections;
using Xunit;

namespace KimaldiConnectorForm.Tests
{
    /// <summary>
    /// Plays the controller on loopback (TCP 127.0.0.1:1001, or UDP 127.0.0.1:6001 for KSP nodes)
    /// and the host: creates the connector and keeps every event it raises.
    /// </summary>
    public sealed class Controller : IDisposable
    {
        /// <summary>
        /// Bounds every blocking step in the fixture: accepting, socket reads and queue takes.
        /// </summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        readonly bool _udp;
        TcpListener _listener;
        TcpClient _tcp;
        StreamReader _reader;
        UdpClient _udpClient;
        /// <summary>
        /// Sender of the last datagram received; it stays null until the first UDP Read.
        /// </summary>
        IPEndPoint _sdk;

        public readonly KimaldiConnector Connector;
        /// <summary>
        /// Blocking collections let a test wait, with a timeout, for events that may be raised on
        /// other threads.
        /// </summary>
        public readonly BlockingCollection<CardVerifyKimaldiEventArgs> Cards = new BlockingCollection<CardVerifyKimaldiEventArgs>();
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();

        public Controller(bool udp = false, Hashtable doors = null, bool button = false, bool listen = true)
        {
            _udp = udp;
            // Device ids "1" and "2" map to KSP nodes 1.1 and 1.2, which is why UDP lines start
            // with "1 1" or "1 2".
            Hashtable kspIdDevRelations = new Hashtable { { "1", new KSPAdress(1, 1) }, { "2", new KSPAdress(1, 2) } };
            Connector = new KimaldiConnector("1", "door", "hall", "127.0.0.1", 1001, doors ?? new Hashtable(), KimaldiCardType.Data8H, button,
                kspIdDevRelations, udp, false, true, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, true);
            // Each handler turns its event into a short string such as "disconnected 1", so tests
            // can compare plain text.
            Connector.OnCardVerifyKimaldi += (sender, e) => Cards.Add(e);
            Connector.OnConnectedDevice += (sender, id) => Events.Add("connected " + id);
            Connector.OnDisconnectedDevice += (sender, id) => Events.Add("disconnected " + id);
            Connector.OnErrorConnectingDevice += (sender, e) => Events.Add("error " + e.Error);
            Connector.OnCardVerifyKimaldiButtonClicked += (sender, e) => Events.Add("button " + e.IdDevice + " " + e.Button);
            Connector.OnKimaldiDigitalInput += (sender, e) => Events.Add("input " + e.IdDevice);
            // Leaving the port unbound lets a test see the connect failure.
            if (!listen)
            {
                return;
            }
            if (udp)
            {
                _udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 6001));
                // With this timeout, a missing datagram makes Receive throw instead of hanging the
                // test.
                _udpClient.Client.ReceiveTimeout = (int)Wait.TotalMilliseconds;
            }
            else
            {
                _listener = new TcpListener(IPAddress.Loopback, 1001);
                // ReuseAddress lets the next test bind port 1001 again right after the previous
                // listener stops.
                _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                _listener.Start();
            }
        }

        /// <summary>Connects the connector and, over TCP, accepts its connection.</summary>
        public bool Connect()
        {
            bool connected = Connector.ConnectEthernet();
            if (!_udp)
            {
                // The connection made by ConnectEthernet waits in the listener's backlog until
                // Accept takes it.
                Accept();
            }
            return connected;
        }

        /// <summary>
        /// Also called directly when the connector reconnects by itself; it replaces _tcp and
        /// _reader with the new link.
        /// </summary>
        public void Accept()
        {
            Task<TcpClient> accepted = _listener.AcceptTcpClientAsync();
            Assert.True(accepted.Wait(Wait), "the connector did not connect");
            _tcp = accepted.Result;
            // A read timeout makes ReadLine throw rather than block when the connector sends
            // nothing.
            _tcp.ReceiveTimeout = (int)Wait.TotalMilliseconds;
            _reader = new StreamReader(_tcp.GetStream(), Encoding.ASCII);
        }

        /// <summary>The next line the SDK sent the controller.</summary>
        public string Read()
        {
            if (!_udp)
            {
                return _reader.ReadLine();
            }
            // Receive stores the sender in _sdk, and the trailing newline is trimmed so results
            // match ReadLine's.
            return Encoding.ASCII.GetString(_udpClient.Receive(ref _sdk)).TrimEnd('\n');
        }

        public void Send(string line)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
            if (_udp)
            {
                _udpClient.Send(bytes, bytes.Length, _sdk);
            }
            else
            {
                _tcp.GetStream().Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>The card number of the card-verify event that the line raises, null when none.</summary>
        public string Card(string line)
        {
            Send(line);
            CardVerifyKimaldiEventArgs card;
            // Returns null if no card event arrives within Wait.
            return Cards.TryTake(out card, Wait) ? card.CardNumber : null;
        }

        public string NextEvent()
        {
            string e;
            return Events.TryTake(out e, Wait) ? e : null;
        }

        public void CloseLink()
        {
            _tcp.Close();
        }

        /// <summary>The connector's 60 s ping timer.</summary>
        public System.Timers.Timer Ping
        {
            // Reads the connector's private _kimaldiPing field by reflection so tests can shorten
            // the interval; renaming that field makes this getter throw.
            get { return (System.Timers.Timer)typeof(KimaldiConnector).GetField("_kimaldiPing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Connector); }
        }

        public void Dispose()
        {
            // Disconnecting first stops the connector before its peer sockets close; the null
            // checks cover the modes that never opened a TCP link, a listener or a UDP socket.
            Connector.Disconnect();
            _tcp?.Close();
            _listener?.Stop();
            _udpClient?.Close();
        }
    }
}
