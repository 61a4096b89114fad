// Stand-in for Kimaldi's SDK (BioNet, one BioMax2 controller over TCP); not Kimaldi's code.
// It opens a real TCP connection to the IP and port it is given and speaks the text lines that the
// README describes: one line per command out, one line per event in, raised from its reader thread.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Kimaldi
{
    public class BioNet
    {
        public delegate void AnsInputUARTEventHandler(byte NumUART, string Ins, string Data);
        public delegate void OnTrackEventHandler(string Track);
        public delegate void NodeTimeOutEventHandler();
        public delegate void OnDigitalInputEventHandler(byte DigInput);
        public delegate void AnsHotResetEventHandler();

        #region events
        public event AnsInputUARTEventHandler AnsInputUART;
        public event OnTrackEventHandler OnTrack;
        public event NodeTimeOutEventHandler NodeTimeOut;
        public event OnDigitalInputEventHandler OnDigitalInput;
        public event AnsHotResetEventHandler AnsHotReset;
        public event EventHandler TCPClose;
        #endregion

        #region private fields
        TcpClient _client;
        StreamWriter _writer;
        volatile bool _linkClosed;
        #endregion

        #region public methods
        public byte OpenPortTCP(string ip, int remotePort, int localPort)
        {
            try
            {
                TcpClient client = new TcpClient(new IPEndPoint(IPAddress.Any, localPort));
                client.Connect(ip, remotePort);
                _writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
                _linkClosed = false;
                _client = client;
                new Thread(() => Read(client)) { IsBackground = true }.Start();
                return 0;
            }
            catch (SocketException)
            {
                return 1;
            }
        }

        public byte ClosePort()
        {
            TcpClient client = _client;
            if (client == null)
            {
                return 1;
            }
            _client = null;
            _writer = null;
            client.Close();
            return 0;
        }

        public byte TestNodeLink()
        {
            return (byte)(_client != null && !_linkClosed ? 0 : 1);
        }

        public byte SetUpBiomax2(byte mode)
        {
            return Send("SetUpBiomax2 " + mode);
        }

        public byte ActivateRelay(byte relay, byte time)
        {
            return Send("ActivateRelay " + relay + " " + time);
        }

        public byte SwitchRelay(byte relay, bool activate)
        {
            return Send("SwitchRelay " + relay + " " + activate);
        }

        public byte HotReset()
        {
            return Send("HotReset");
        }

        public byte ClearCrashInfo()
        {
            return Send("ClearCrashInfo");
        }
        #endregion

        #region private methods
        private byte Send(string line)
        {
            StreamWriter writer = _writer;
            if (writer == null || _linkClosed)
            {
                return 1;
            }
            try
            {
                writer.WriteLine(line);
                return 0;
            }
            catch (IOException)
            {
                return 1;
            }
        }

        private void Read(TcpClient client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Raise(line);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            if (client == _client)
            {
                _linkClosed = true;
                TCPClose?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Raise(string line)
        {
            string[] fields = line.Split(new[] { ' ' }, 2);
            string args = fields.Length > 1 ? fields[1] : string.Empty;
            try
            {
                switch (fields[0])
                {
                    case "OnTrack":
                        OnTrack?.Invoke(args);
                        break;
                    case "AnsInputUART":
                        string[] uart = args.Split(new[] { ' ' }, 3);
                        AnsInputUART?.Invoke(byte.Parse(uart[0]), uart[1], uart[2]);
                        break;
                    case "OnDigitalInput":
                        OnDigitalInput?.Invoke(byte.Parse(args));
                        break;
                    case "AnsHotReset":
                        AnsHotReset?.Invoke();
                        break;
                    case "NodeTimeOut":
                        NodeTimeOut?.Invoke();
                        break;
                }
            }
            catch (SystemException)
            {
                // a line whose arguments do not parse is no event
            }
        }
        #endregion
    }
}
