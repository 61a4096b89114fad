/*
 * Drives the Kimaldi connector through Controller and checks the command lines it sends, the
 * events it raises and the values it accepts. It covers unlock and relay commands, hot reset and
 * its answer, operations the connector cannot perform, and digital inputs that open doors and fill
 * DigitalInput. Most tests connect and discard the first line read (two over UDP), then send
 * device lines with Send and check Read and NextEvent.
 */
using System;
using System.Collections;
using DeviceConnections;
using Xunit;

namespace KimaldiConnectorForm.Tests
{
    public class CommandTests
    {
        [Fact]
        public void UnlockDoorActivatesTheRelayOfThatNode()
        {
            // Over UDP every line leads with appId and nodeId. Device id 2 with door 3 gives "1 2
            // ActivateRelay 2 20": node 2 of app 1, relay 3 minus 1, delay 20.
            using (Controller controller = new Controller(udp: true))
            {
                controller.Connect();
                controller.Read();
                controller.Read();
                Assert.True(controller.Connector.UnlockDoor("2", 20, 3, false));
                Assert.Equal("1 2 ActivateRelay 2 20", controller.Read());
            }
        }

        /// <summary>
        /// Door 5 or 0, delay 256 or -1, and unknown id 9 must be refused. Door 4 with delay 255
        /// and door 1 with delay 0 pass, the boundaries of the accepted ranges.
        /// </summary>
        [Theory]
        [InlineData("1", 20, 5, false)]
        [InlineData("1", 20, 0, false)]
        [InlineData("1", 256, 1, false)]
        [InlineData("1", -1, 1, false)]
        [InlineData("9", 20, 1, false)]
        [InlineData("1", 255, 4, true)]
        [InlineData("1", 0, 1, true)]
        public void UnlockDoorTakesDoorsOneToFourDelaysUpTo255AndKnownDevices(string id, int delay, int door, bool unlocked)
        {
            using (Controller controller = new Controller())
            {
                controller.Connect();
                controller.Read();
                Assert.Equal(unlocked, controller.Connector.UnlockDoor(id, delay, door, false));
                if (unlocked)
                {
                    Assert.Equal("ActivateRelay " + (door - 1) + " " + delay, controller.Read());
                }
            }
        }

        [Fact]
        public void SwitchRelaySwitchesItOnAndOff()
        {
            using (Controller controller = new Controller())
            {
                controller.Connect();
                controller.Read();
                // Door 2 maps to relay 1, and the bool appears as True or False, the way C#
                // formats it in a string.
                Assert.True(controller.Connector.SwitchRelay("1", 2, true));
                Assert.Equal("SwitchRelay 1 True", controller.Read());
                Assert.True(controller.Connector.SwitchRelay("1", 2, false));
                Assert.Equal("SwitchRelay 1 False", controller.Read());
            }
        }

        [Theory]
        [InlineData("1", 5)]
        [InlineData("1", 0)]
        [InlineData("9", 1)]
        public void SwitchRelayRefusesAnotherDoorOrAnUnknownDevice(string id, int door)
        {
            using (Controller controller = new Controller())
            {
                controller.Connect();
                Assert.False(controller.Connector.SwitchRelay(id, door, true));
            }
        }

        [Fact]
        public void RestartSendsAHotResetAndItsAnswerRaisesConnected()
        {
            using (Controller controller = new Controller())
            {
                controller.Connect();
                controller.Read();
                // The next line read is the HotReset for id 1, so the refused id 9 sent nothing.
                Assert.False(controller.Connector.Restart("9"));
                Assert.True(controller.Connector.Restart("1"));
                Assert.Equal("HotReset", controller.Read());
                // The device's answer to the reset must raise the connected event for id 1.
                controller.Send("AnsHotReset");
                Assert.Equal("connected 1", controller.NextEvent());
            }
        }

        [Fact]
        public void WhatAKimaldiCannotDoRaisesTheErrorOrThrows()
        {
            // No device is listening here. FirmwareVersion returns an empty string and raises the
            // error event with the HelperNotFound text from GetStringFromLastError, while
            // getWorkCode throws instead.
            using (Controller controller = new Controller(listen: false))
            {
                Assert.Equal(string.Empty, controller.Connector.FirmwareVersion());
                Assert.Equal("error The device does not support this operation", controller.NextEvent());
                Assert.Throws<NotSupportedException>(() => controller.Connector.getWorkCode("1"));
            }
        }

        /// <summary>
        /// TCP lines have no address and report device id 1; UDP lines lead with "1 2 " and report
        /// id 2.
        /// </summary>
        [Theory]
        [InlineData(false, "", "1")]
        [InlineData(true, "1 2 ", "2")]
        public void ADigitalInputOpensItsDoorOnceWithTheButtonSet(bool udp, string node, string idDevice)
        {
            using (Controller controller = new Controller(udp: udp, button: true))
            {
                controller.Connect();
                controller.Read();
                if (udp)
                {
                    controller.Read();
                }
                controller.Send(node + "OnDigitalInput 1");
                Assert.Equal(node + "ActivateRelay 0 20", controller.Read());
                // The button event, carrying the device id and input 1, comes before the
                // digital-input event.
                Assert.Equal("button " + idDevice + " 1", controller.NextEvent());
                Assert.Equal("input " + idDevice, controller.NextEvent());
                // Repeating input 1 must open nothing new: the next relay line is relay 1, from
                // input value 3, which adds the bit for input 2.
                controller.Send(node + "OnDigitalInput 1");
                controller.Send(node + "OnDigitalInput 3");
                Assert.Equal(node + "ActivateRelay 1 20", controller.Read());
            }
        }

        /// <summary>
        /// Each value is a bit mask for inputs 1 to 4. A value of 5 sets inputs 1 and 3, giving
        /// 1010. Sending 15 and then 2 leaves only input 2, giving 0100, and 15 then 0 clears all
        /// four.
        /// </summary>
        [Theory]
        [InlineData("5", "1010")]
        [InlineData("15 2", "0100")]
        [InlineData("15 0", "0000")]
        public void DigitalInputsFollowTheBits(string inputs, string table)
        {
            using (Controller controller = new Controller())
            {
                controller.Connect();
                foreach (string input in inputs.Split(' '))
                {
                    controller.Send("OnDigitalInput " + input);
                    // Skips the button events an input raises until another event arrives, so the
                    // next value is sent only after this one was handled.
                    while (controller.NextEvent().StartsWith("button"))
                    {
                    }
                }
                Hashtable digitalInput = controller.Connector.DigitalInput;
                // Reads entries 1 to 4 of the connector's table and joins them in order into a
                // four-character string.
                Assert.Equal(table, "" + digitalInput[1] + digitalInput[2] + digitalInput[3] + digitalInput[4]);
            }
        }
    }
}
