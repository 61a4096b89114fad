/*
 * Drives KimaldiConnector's Ethernet connect, disconnect, reconnect and node-timeout handling
 * against the Controller fixture, which listens on loopback and records every event the connector
 * raises. Each test builds a Controller in a using block, so its Dispose disconnects the connector
 * and frees the socket before the next test starts. Test parallelization is disabled for the
 * assembly because every test binds the same fixed loopback ports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using DeviceConnections;
using log4net.Appender;
using log4net.Config;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KimaldiConnectorForm.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ConnectEthernetOverTcpSetsTheBiomax2Up()
        {
            using (Controller controller = new Controller())
            {
                // Controller.Connect returns ConnectEthernet's result, and over TCP it has already
                // accepted the link, so the first line read is the setup command the connector
                // sends once connected.
                Assert.True(controller.Connect());
                Assert.Equal("SetUpBiomax2 0", controller.Read());
                Assert.True(controller.Connector.Connected);
            }
        }

        [Fact]
        public void ConnectEthernetWithNothingListeningRaisesTheError()
        {
            using (Controller controller = new Controller(listen: false))
            {
                // With listen false nothing is bound to port 1001, so the connect attempt fails
                // and the error handler queues "error ..." text containing the open-port error.
                Assert.False(controller.Connector.ConnectEthernet());
                Assert.Contains("Error Code Open Port", controller.NextEvent());
            }
        }

        [Fact]
        public void ConnectEthernetOverUdpSetsEachKspNodeUpAndHearsItsCards()
        {
            // UDP mode addresses KSP nodes, and the fixture maps device ids "1" and "2" to nodes
            // 1.1 and 1.2, so one setup datagram is expected per node.
            using (Controller controller = new Controller(udp: true, doors: new Hashtable { { DoorTypeKimaldi.TTL2, ReaderTypeKimaldi.RFID_MIFARE } }))
            {
                Assert.True(controller.Connect());
                List<string> lines = new List<string> { controller.Read(), controller.Read() };
                // The two datagrams can arrive in either order, so they are sorted before the
                // comparison.
                lines.Sort();
                Assert.Equal(new[] { "1 1 SetUpBIOMAX2 0", "1 2 SetUpBIOMAX2 0" }, lines);
                // The line is addressed to node 1.2, which the fixture maps to device id "2", so
                // the card event carries IdDevice 2 and the number after the '#'.
                controller.Send("1 2 OnTrack #987654");
                CardVerifyKimaldiEventArgs card;
                Assert.True(controller.Cards.TryTake(out card, Controller.Wait));
                Assert.Equal("2 987654", card.IdDevice + " " + card.CardNumber);
            }
        }

        [Fact]
        public void DisconnectClosesThePortUntilConnectedAgain()
        {
            using (Controller controller = new Controller(doors: new Hashtable { { DoorTypeKimaldi.TTL1, ReaderTypeKimaldi.RFID_EM } }))
            {
                controller.Connect();
                controller.Read();
                // A 200 ms ping interval means the one-second wait below covers several ticks, so
                // a false result shows the ping did not reconnect after Disconnect.
                controller.Ping.Interval = 200;
                Assert.True(controller.Connector.Disconnect());
                // After the connector closes its side, ReadLine reaches end of stream and returns
                // null.
                Assert.Null(controller.Read());
                Assert.False(SpinWait.SpinUntil(() => controller.Connector.Connected, TimeSpan.FromSeconds(1)));
                controller.Connect();
                Assert.Equal("12345678", controller.Card("OnTrack *133156331854"));
                CardVerifyKimaldiEventArgs again;
                // One line must raise exactly one card event even after a disconnect and reconnect
                // cycle.
                Assert.False(controller.Cards.TryTake(out again, TimeSpan.FromSeconds(1)));
            }
        }

        [Fact]
        public void TheControllerClosingTheConnectionRaisesDisconnected()
        {
            using (Controller controller = new Controller())
            {
                controller.Connect();
                // Only the fixture's end of the link is closed; the connector has to notice on its
                // own and raise the event for device id "1".
                controller.CloseLink();
                Assert.Equal("disconnected 1", controller.NextEvent());
            }
        }

        [Fact]
        public void ANodeTimeOutMakesTheTcpConnectorNotConnectedAndIsLoggedOverUdp()
        {
            // The UDP case raises no event for a node timeout, so log4net output is captured in
            // memory and searched for the message.
            MemoryAppender log = new MemoryAppender();
            BasicConfigurator.Configure(log);
            using (Controller tcp = new Controller())
            {
                tcp.Connect();
                tcp.Send("NodeTimeOut");
                Assert.True(SpinWait.SpinUntil(() => !tcp.Connector.Connected, Controller.Wait));
            }
            using (Controller udp = new Controller(udp: true))
            {
                udp.Connect();
                // This Read also records the connector's UDP endpoint, which the following Send
                // needs as its destination.
                udp.Read();
                udp.Send("1 2 NodeTimeOut");
                Assert.True(SpinWait.SpinUntil(() => Array.Exists(log.GetEvents(), e => e.RenderedMessage == "NodeTimeOut on device node : 1.2"), Controller.Wait));
            }
        }

        [Fact]
        public void APingOnALostLinkConnectsAgain()
        {
            using (Controller controller = new Controller())
            {
                controller.Connect();
                Assert.Equal("SetUpBiomax2 0", controller.Read());
                controller.Ping.Interval = 200;
                // Once the link is dropped, a ping tick connects again; Accept takes the new
                // connection, and the setup line is sent a second time.
                controller.CloseLink();
                controller.Accept();
                Assert.Equal("SetUpBiomax2 0", controller.Read());
                Assert.True(SpinWait.SpinUntil(() => controller.Connector.Connected, Controller.Wait));
            }
        }
    }
}
