// Stand-in for Kimaldi's SDK (BioKSP, KSP nodes over UDP addressed by AppId.NodeId); not Kimaldi's code.
// It sends real datagrams to the IP and port it is given and speaks the text lines that the README describes,
// each line led by the node's address: one line per command out, one line per event in, raised from
// its reader thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Kimaldi
{
    public class BioKSP
    {
        public delegate void AnsInputUARTEventHandler(byte uiAppId, byte uiNodeId, byte NumUART, string Ins, string Data);
        public delegate void OnTrackEventHandler(byte uiAppId, byte uiNodeId, string Track);
        public delegate void NodeTimeOutEventHandler(byte uiAppId, byte uiNodeId);
        public delegate void OnDigitalInputEventHandler(byte uiAppId, byte uiNodeId, byte DigInput);
        public delegate void AnsHotResetEventHandler(byte uiAppId, byte uiNodeId);

        #region events
        public event AnsInputUARTEventHandler AnsInputUART;
        public event OnTrackEventHandler OnTrack;
        public event NodeTimeOutEventHandler NodeTimeOut;
        public event OnDigitalInputEventHandler OnDigitalInput;
        public event AnsHotResetEventHandler AnsHotReset;
        #endregion

        #region private fields
        UdpClient _client;
        #endregion

        #region public methods
        public byte OpenPortUDP(string ip, int port)
        {
            try
            {
                UdpClient client = new UdpClient();
                client.Connect(ip, port);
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
            UdpClient client = _client;
            if (client == null)
            {
                return 1;
            }
            _client = null;
            client.Close();
            return 0;
        }

        public byte SetUpBIOMAX2(byte appId, byte nodeId, byte mode, string text)
        {
            return Send(appId, nodeId, "SetUpBIOMAX2 " + mode + " " + text);
        }

        public byte ActivateRelay(byte appId, byte nodeId, byte relay, byte time)
        {
            return Send(appId, nodeId, "ActivateRelay " + relay + " " + time);
        }

        public byte SwitchRelay(byte appId, byte nodeId, byte relay, bool activate)
        {
            return Send(appId, nodeId, "SwitchRelay " + relay + " " + activate);
        }

        public byte HotReset(byte appId, byte nodeId)
        {
            return Send(appId, nodeId, "HotReset");
        }
        #endregion

        #region private methods
        private byte Send(byte appId, byte nodeId, string command)
        {
            UdpClient client = _client;
            if (client == null)
            {
                return 1;
            }
            try
            {
                byte[] datagram = Encoding.ASCII.GetBytes(appId + " " + nodeId + " " + command.TrimEnd() + "\n");
                client.Send(datagram, datagram.Length);
                return 0;
            }
            catch (SocketException)
            {
                return 1;
            }
        }

        private void Read(UdpClient client)
        {
            IPEndPoint from = null;
            while (client == _client)
            {
                try
                {
                    string text = Encoding.ASCII.GetString(client.Receive(ref from));
                    foreach (string line in text.Split('\n'))
                    {
                        Raise(line.TrimEnd('\r'));
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }
        }

        private void Raise(string line)
        {
            string[] fields = line.Split(new[] { ' ' }, 4);
            if (fields.Length < 3)
            {
                return;
            }
            string args = fields.Length > 3 ? fields[3] : string.Empty;
            try
            {
                byte appId = byte.Parse(fields[0]);
                byte nodeId = byte.Parse(fields[1]);
                switch (fields[2])
                {
                    case "OnTrack":
                        OnTrack?.Invoke(appId, nodeId, args);
                        break;
                    case "AnsInputUART":
                        string[] uart = args.Split(new[] { ' ' }, 3);
                        AnsInputUART?.Invoke(appId, nodeId, byte.Parse(uart[0]), uart[1], uart[2]);
                        break;
                    case "OnDigitalInput":
                        OnDigitalInput?.Invoke(appId, nodeId, byte.Parse(args));
                        break;
                    case "AnsHotReset":
                        AnsHotReset?.Invoke(appId, nodeId);
                        break;
                    case "NodeTimeOut":
                        NodeTimeOut?.Invoke(appId, nodeId);
                        break;
                }
            }
            catch (SystemException)
            {
                // a line whose address or arguments do not parse is no event
            }
        }
        #endregion
    }
}
