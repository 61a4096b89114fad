/*
 * Parses the command line into door-to-reader and id-to-address tables plus card and button
 * options, builds one connector from them, prints each event it raises and reports the result of
 * the first ConnectEthernet. Each later line of standard input goes through Run, which maps a
 * command word to one connector call and returns its result text. This goes on until input ends or
 * a line trims to quit. Bad arguments print the usage text and return exit code 1 before any
 * connector is created.
 */
using System;
using System.Collections;
using DeviceConnections;
using KimaldiConnectorForm;
using log4net.Config;

namespace KimaldiExample
{
    /// <summary>
    /// Plays the host's part: creates the connector from the command line, prints every event it
    /// raises, and turns the commands read from standard input into the connector's calls.
    /// </summary>
    public static class Program
    {
        const string Usage = "usage: KimaldiExample.exe IP tcp|udp [DOOR=READER ...] [ID=APPID.NODEID ...] [card=Complete10H|Data8H] [button=true|false]";

        public static int Main(string[] args)
        {
            Hashtable doorDevices = new Hashtable();
            Hashtable kspIdDevRelations = new Hashtable();
            KimaldiCardType cardType = KimaldiCardType.Data8H;
            bool button = false;
            try
            {
                // Options start at the third argument, since the first two are the IP and the
                // transport. The checks run in order, so card and button win over door names. A
                // word that names a DoorTypeKimaldi member maps a door to a reader, and any other
                // key is read as an id with an APPID.NODEID address. Repeating a key keeps its
                // last value.
                for (int i = 2; i < args.Length; i++)
                {
                    string[] pair = args[i].Split('=');
                    if (pair[0] == "card")
                    {
                        cardType = (KimaldiCardType)Enum.Parse(typeof(KimaldiCardType), pair[1]);
                    }
                    else if (pair[0] == "button")
                    {
                        button = bool.Parse(pair[1]);
                    }
                    else if (Enum.IsDefined(typeof(DoorTypeKimaldi), pair[0]))
                    {
                        doorDevices[Enum.Parse(typeof(DoorTypeKimaldi), pair[0])] = Enum.Parse(typeof(ReaderTypeKimaldi), pair[1]);
                    }
                    else
                    {
                        // Each part must parse as a byte: ID=1.300 throws OverflowException and
                        // ID=1 throws IndexOutOfRangeException, and both end in the usage text.
                        string[] address = pair[1].Split('.');
                        kspIdDevRelations[pair[0]] = new KSPAdress(byte.Parse(address[0]), byte.Parse(address[1]));
                    }
                }
                // This is checked after the loop, so a missing transport also fails here: with
                // fewer than two arguments, args[1] throws IndexOutOfRangeException.
                if (args[1] != "tcp" && args[1] != "udp")
                {
                    throw new FormatException();
                }
            }
            catch (Exception error) when (error is IndexOutOfRangeException || error is FormatException || error is ArgumentException || error is OverflowException)
            {
                Console.Error.WriteLine(Usage);
                return 1;
            }

            // Sets up log4net with a console appender before the connector exists, so the
            // connector's logging goes to the console.
            BasicConfigurator.Configure();
            KimaldiConnector connector = new KimaldiConnector("1", "Kimaldi", "example", args[0], 1001, doorDevices, cardType, button, kspIdDevRelations, args[1] == "udp",
                false, true, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, true);
            // The handlers are attached before ConnectEthernet so that events raised while
            // connecting are printed too.
            connector.OnConnectedDevice += (sender, idDevice) => Console.WriteLine("event connected: " + idDevice);
            connector.OnDisconnectedDevice += (sender, idDevice) => Console.WriteLine("event disconnected: " + idDevice);
            connector.OnErrorConnectingDevice += (sender, e) => Console.WriteLine("event error: " + e.IdDevice + " " + e.Name + " " + e.Ip + " " + e.Date + " " + e.Error);
            connector.OnCardVerifyKimaldi += (sender, e) => Console.WriteLine("event card: device " + e.IdDevice + " door " + e.DoorType + " number " + e.CardNumber + " data " + e.AllData);
            connector.OnCardVerifyKimaldiButtonClicked += (sender, e) => Console.WriteLine("event button: device " + e.IdDevice + " inputs " + e.Button);
            // Hashtable returns null for a missing key, so an input the device did not report
            // prints as empty.
            connector.OnKimaldiDigitalInput += (sender, e) => Console.WriteLine("event digital input: device " + e.IdDevice + " inputs 1=" + e.DigitalInput[1] + " 2=" + e.DigitalInput[2] + " 3=" + e.DigitalInput[3] + " 4=" + e.DigitalInput[4]);
            Console.WriteLine("ConnectEthernet: " + connector.ConnectEthernet());

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Console.WriteLine(Run(connector, line));
            }
            return 0;
        }

        /// <summary>
        /// unlock ID DOOR DELAY, switch ID DOOR on|off, restart ID, connect, disconnect.
        /// </summary>
        static string Run(KimaldiConnector connector, string line)
        {
            // RemoveEmptyEntries lets several spaces separate words; an empty or blank line gives
            // no words and falls through to the cannot read reply.
            string[] command = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (command.Length > 0 ? command[0] : string.Empty)
                {
                    case "unlock":
                        // The fourth word becomes the second argument and the third word the
                        // third, so unlock 5 2 3000 calls UnlockDoor("5", 3000, 2, false).
                        return "UnlockDoor: " + connector.UnlockDoor(command[1], int.Parse(command[3]), int.Parse(command[2]), false);
                    case "switch":
                        // Any word other than on or off throws FormatException, which the catch
                        // turns into the cannot read reply before SwitchRelay is called.
                        bool activate = command[3] == "on" ? true : command[3] == "off" ? false : throw new FormatException();
                        return "SwitchRelay: " + connector.SwitchRelay(command[1], int.Parse(command[2]), activate);
                    case "restart":
                        return "Restart: " + connector.Restart(command[1]);
                    case "connect":
                        return "ConnectEthernet: " + connector.ConnectEthernet();
                    case "disconnect":
                        return "Disconnect: " + connector.Disconnect();
                }
            }
            catch (Exception error) when (error is IndexOutOfRangeException || error is FormatException || error is OverflowException)
            {
            }
            // Reached for unknown commands and for missing or unparsable words; exceptions of
            // other types are not caught here and leave Run.
            return "cannot read: " + line;
        }
    }
}
