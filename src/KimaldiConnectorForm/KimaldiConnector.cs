/*
 * Connects a card-reader door controller to the DeviceConnection base events the rest of the
 * program uses. The controller is reached through the BioNet TCP client or the BioKSP UDP client,
 * chosen once by _kimaldiUdpCommunication. ConnectEthernet opens the port, attaches the SDK event
 * handlers and sets up the node or nodes. From then on the SDK raises reader tracks, UART frames,
 * digital inputs, resets and timeouts into the handlers here, which turn raw reader data into a
 * decimal card number and raise CardVerifyKimaldi or the digital-input events. Device ids are
 * strings mapped through _kspIdDevRelations to app/node addresses, and a one-minute timer started
 * by ConnectEthernet checks the TCP link and rebuilds the client when the check fails.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using DeviceConnections;
using Kimaldi;
using AccessUtils;
using System.Timers;
using System.Globalization;
namespace KimaldiConnectorForm
{
    /// <summary>
    /// Keeps one SDK client per transport, but only the one selected by _kimaldiUdpCommunication is
    /// ever opened or commanded. Every event handler and relay method branches on that flag. Most
    /// of the other DeviceConnection members have no device behind them here: they raise an error
    /// event, return a fixed value, or throw NotSupportedException.
    /// </summary>
    public class KimaldiConnector : DeviceConnection
    {
        #region private fields
        /// <summary>
        /// TCP client used when _kimaldiUdpCommunication is false. The ping handler replaces this
        /// instance with a new BioNet after a failed link test. The handlers attached in
        /// ConnectEthernet belong to whichever instance was current when it ran, so the reconnect
        /// has to go through ConnectEthernet again.
        /// </summary>
        BioNet _kimaldiControl = new BioNet();
        /// <summary>
        /// UDP client opened on port 6001 when _kimaldiUdpCommunication is true. One client serves
        /// every node listed in _kspIdDevRelations, and its events carry the app and node id of the
        /// sender.
        /// </summary>
        BioKSP _kimaldiControlUDP = new BioKSP();
        byte _mode;
        /// <summary>
        /// Return code of the most recent SDK call, shared by the connect, restart, relay and
        /// switch methods. Each check here treats 0 as success. The constructor seeds it with 255,
        /// so nothing reads as success before a real call.
        /// </summary>
        byte _result;
        /// <summary>
        /// Door table used as a set of DoorTypeKimaldi keys (UART1, UART2, TTL1, TTL2), each mapped
        /// to the ReaderTypeKimaldi that decides how its raw data is parsed. The UART handler drops
        /// input from a port whose key is absent, and so does the TTL handler for prefixed tracks.
        /// </summary>
        Hashtable _doorDevices;
        KimaldiConnectorForm _kimaldiDeviceForm;
        /// <summary>
        /// Cast to int, this is the number of leading hex characters skipped before the remaining
        /// digits are parsed as the card number in the Data10H parsers.
        /// </summary>
        KimaldiCardType _cardType;
        /// <summary>
        /// When true, a digital input that goes from 0 to 1 also pulses the relay with the same
        /// number for a delay of 20, through UnlockDoor.
        /// </summary>
        bool _button;
        /// <summary>
        /// One-minute link check, created in InitTimers but started only by ConnectEthernet. Relay
        /// and switch commands stop it and restart it afterwards, which also pushes the next check
        /// a full interval away.
        /// </summary>
        System.Timers.Timer _kimaldiPing;

        /// <summary>
        /// Status per device id, built from the same keys as _kspIdDevRelations with every value 0.
        /// The UDP node timeout handler writes into it.
        /// </summary>
        Hashtable _nodeTimeOutResults;
        /// <summary>
        /// Transport switch fixed at construction: true routes every open, event hookup, relay,
        /// switch, reset and close through BioKSP, false through BioNet.
        /// </summary>
        bool _kimaldiUdpCommunication;
        #endregion

        #region public methods

        /// <summary>
        /// Passes the shared settings to DeviceConnection and keeps only the reader-specific ones.
        /// No connection is made here; ConnectEthernet must be called before any reader events
        /// arrive or relay commands can succeed.
        /// </summary>
        public KimaldiConnector(string idDevice, string name, string location, string ip, int port, Hashtable doorDevices, KimaldiCardType cardType, bool button, Hashtable kspIdDevRelations, bool kimaldiUdpCommunication, bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int deviceTimeZone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs)
            : base(idDevice, name, location, ip, port, doorDevices, timeDevice, accessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, deviceTimeZone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice, secondsToIgnoreMovementsFromIntegrationDevice, realTimeMovs)
        {
            // The form gets a back-reference to this connector. Failures while setting its name
            // and IP are swallowed so construction still completes.
            _kimaldiDeviceForm = new KimaldiConnectorForm(this);
            try
            {
                _kimaldiDeviceForm.DevName = this._name;
                _kimaldiDeviceForm.DevIp = this._ip;
            }
            catch { }
            _doorDevices =  doorDevices;
            _mode = 0;
            _result = 255;
            this._deviceType = DevicesType.Kimaldi;
            this._timeTrackDeviceType = TimeTrackDevicesType.Nothing;
            _cardType = cardType;
            _button = button;
            // Builds the input table for inputs 1–4 before any SDK event can arrive, because
            // DigitalInputReceive reads and writes those keys.
            FillDigitalInput();
            _kimaldiUdpCommunication = kimaldiUdpCommunication;
            // Only creates and wires the ping timer; it stays stopped until ConnectEthernet
            // succeeds.
            InitTimers();
            // This assignment must come before BuildNodeTimeOutResults, which reads the relations
            // table to create one status entry per device id.
            _kspIdDevRelations = kspIdDevRelations;
            _nodeTimeOutResults = this.BuildNodeTimeOutResults(_kspIdDevRelations);
        }

        /// <summary>
        /// The timer uses the default AutoReset of System.Timers.Timer, so once started it fires
        /// every interval on a thread-pool thread until stopped.
        /// </summary>
        private void InitTimers()
        {
            _kimaldiPing = new System.Timers.Timer();
            // 60000 ms, one link check per minute.
            _kimaldiPing.Interval = 60000;
            _kimaldiPing.Elapsed += new ElapsedEventHandler(_kimaldiPing_Elapsed);
        }

        /// <summary>
        /// Replaces the table with a new Hashtable holding keys 1–4, each set to 0. It runs at
        /// construction and whenever the device reports that no input is active. Because a new
        /// object is created, anything still holding the previous table keeps its old values.
        /// </summary>
        private void FillDigitalInput()
        {
            _digitalInput = new Hashtable();
            _digitalInput.Add(1, 0);
            _digitalInput.Add(2, 0);
            _digitalInput.Add(3, 0);
            _digitalInput.Add(4, 0);
        }

        #region kimaldi events

        /// <summary>
        /// UDP hot-reset answer: the app/node pair is mapped back to a device id ("0" when no
        /// relation matches) and reported as connected.
        /// </summary>
        private void _kimaldiControl_AnsHotResetUDP(byte uiAppId, byte uiNodeId)
        {
            LogMessage("On _kimaldiControl_AnsHotResetUDP receive !  ");
            ConnectedDevice(this, GetIdDevice(uiAppId,uiNodeId));
        }

        /// <summary>
        /// TCP variant of the hot-reset answer; there is a single node, so the connector's own id
        /// is reported.
        /// </summary>
        internal void _kimaldiControl_AnsHotReset()
        {
            LogMessage("On _kimaldiControl_AnsHotReset receive !  ");
            ConnectedDevice(this, this.IdDevice);
        }

        /// <summary>
        /// The TCP link closed: reports this connector's id as disconnected, passing the SDK object
        /// as the sender.
        /// </summary>
        public void _kimaldiControl_TCPClose(object sender, EventArgs e)
        {
            DisconnectedDevice(sender, _idDevice);
        }

        /// <summary>
        /// UDP digital input: resolves which device sent it, then shares the bit handling with the
        /// TCP path.
        /// </summary>
        private void _kimaldiControl_OnDigitalInputUDP(byte uiAppId, byte uiNodeId, byte DigInput)
        {
            DigitalInputReceive(DigInput, GetIdDevice(uiAppId, uiNodeId));
        }

        /// <summary>
        /// TCP digital input, always credited to this connector's own id.
        /// </summary>
        public void _kimaldiControl_OnDigitalInput(byte DigInput)
        {
            DigitalInputReceive(DigInput, _idDevice);
        }

        /// <summary>
        /// Turns an input byte into the 1–4 input table, pulses relays for rising edges when
        /// _button is set, and raises the print and digital-input events. Bit n (least significant
        /// = 1) lands on key n. For example, 5 is "101" (length 3): the padding loop clears key 4,
        /// then i=0 sets key 3, i=1 clears key 2 and i=2 sets key 1. A zero byte instead resets
        /// every key through FillDigitalInput.
        /// </summary>
        private void DigitalInputReceive(byte DigInput, String idDevice)
        {
            try
            {
                AccessUtils.AccessUtils.Log.Info("On _kimaldiControl_OnDigitalInput receive ! DigInput : " + DigInput);
                if (DigInput != 0)
                {
                    AccessUtils.AccessUtils.Log.Info("DigInput : "+DigInput);
                    // Base-2 text with the most significant bit first and no leading zeros, so its
                    // length is the highest active input number (values up to 15 give 1–4
                    // characters).
                    string inputBits = Convert.ToString(DigInput, 2);
                    int length = inputBits.Length;

                    // Keys above the highest set bit get no character in the string, so they are
                    // cleared here. For 3 ("11") the loop clears keys 4 and 3.
                    if (length < 4)
                    {
                        for (int k = 0; k < (4 - length); k++)
                        {
                            this.DigitalInput[4-k] = 0;
                        }
                    }
                    bool printed = false;
                    for (int i = 0; i < length; i++)
                    {
                        AccessUtils.AccessUtils.Log.Info("Iterating for digital values");
                        if (inputBits[i] == '1')
                        {
                            AccessUtils.AccessUtils.Log.Info("digitalValue[" + i + "] set to '1'! ");
                            // The relay is pulsed only on a rising edge: the key is checked before
                            // it is set to 1 below, so an input held high across repeated events
                            // opens the door once.
                            if (_button)
                            {
                                AccessUtils.AccessUtils.Log.Info("In button -> digital DigitalInput[length - i] : " + Convert.ToInt16(DigitalInput[length - i]));
                                if (Convert.ToInt16(DigitalInput[length - i]) != 1)
                                {
                                    this.UnlockDoor(idDevice,20,(length - i),false);
                                }
                            }
                            // Must run after the button check above; setting the key first would
                            // hide the rising edge.
                            this.DigitalInput[length - i] = 1;
                            // At most one print event per input byte, carrying the whole bit
                            // string, even when several inputs are active together.
                            if (!printed)
                            {
                                printTicket(inputBits, idDevice);
                                printed = true;
                            }
                        }
                        else
                        {
                            this.DigitalInput[length - i] = 0;
                        }
                    }
                }
                else
                {
                    AccessUtils.AccessUtils.Log.Info("e.digInput "+DigInput+" != 0 !! Going to reset hashtable!");
                    // A zero byte means no input is active, so all four keys go back to 0 in one
                    // step instead of going through the bit loop.
                    FillDigitalInput();
                }
                // Raised for both the zero and the non-zero case. It carries the current table,
                // the resolved device id and this connector's own id.
                this.KimaldiOnDigitalInput(new KimaldiOnDigitalInputEventArgs(DigitalInput, idDevice,_idDevice));
            }
            catch (Exception error)
            {
                // Failures are logged and not rethrown, so an SDK event thread never sees an
                // exception from here.
                AccessUtils.AccessUtils.Log.Error("Error on _kimaldiControl_OnDigitalInput for ksp : " + IdDevice, error);
            
            }
        }

        /// <summary>
        /// Forwards the raw bit string and device id to the base class's button-click event.
        /// </summary>
        private void printTicket(string button, string idDevice)
        {
            base.CardVerifyKimaldiButtonClicked(this, new CardVerifyKimaldiButtonClickEventArgs(button,idDevice));
        }

        /// <summary>
        /// Normalises a barcode: one leading 'F' is dropped, then characters are cut from the end
        /// until at most 13 remain. For example "F1234567890123456" becomes "1234567890123456" (16
        /// chars) and then "1234567890123". Shorter input passes through unchanged.
        /// </summary>
        private string ParseBarcode(string dataFromReader)
        {
            string returnValue = dataFromReader;
            if (returnValue.StartsWith("F"))
            {
                AccessUtils.AccessUtils.Log.Debug("remove char F from barcode type: " + returnValue);
                returnValue = returnValue.Remove(0, 1);
                AccessUtils.AccessUtils.Log.Debug("Number after delete char F: " + returnValue);
            }
            while (returnValue.Length > 13)
            {
                AccessUtils.AccessUtils.Log.Debug("Number has more than 13: " + returnValue);
                returnValue = returnValue.Remove(returnValue.Length - 1);
            }
            return returnValue;
        }

        /// <summary>
        /// UDP serial-port reading: the sender is resolved to a device id, and the instruction text
        /// is not used.
        /// </summary>
        private void _kimaldiControl_AnsInputUARTUDP(byte uiAppId, byte uiNodeId, byte NumUART, string Ins, string Data)
        {
            UARTReceived(NumUART, Data, GetIdDevice(uiAppId, uiNodeId));
        }

        /// <summary>
        /// TCP serial-port reading, credited to this connector's own id.
        /// </summary>
        public void _kimaldiControl_AnsInputUART(byte NumUART, string Ins, string Data)
        {
            UARTReceived(NumUART, Data, _idDevice);
        }

        /// <summary>
        /// Maps the serial port number to a door, parses Data according to that door's reader type,
        /// and raises CardVerifyKimaldi with the decimal card number. It returns without an event
        /// for null data, a port other than 0 or 1, a door missing from _doorDevices, a reader type
        /// with no branch here, or a failed PROMAG conversion.
        /// </summary>
        private void UARTReceived(byte NumUART, string Data, string idDevice)
        {
            try
            {
                AccessUtils.AccessUtils.Log.Info("UART receive!!! " + Data);
                if (Data is null)
                {
                    this.LogMessage("Uart value receive is null!");
                    return;
                }
                DoorTypeKimaldi doorType = DoorTypeKimaldi.Unknown;
                string allData = string.Empty;
                string number10H = "-1";
                // Port numbering is zero-based while the door types are one-based: port 0 maps to
                // UART1 and port 1 to UART2.
                if (NumUART == 0)
                {
                    doorType = DoorTypeKimaldi.UART1;
                    if (!_doorDevices.Contains(doorType))
                    {
                        AccessUtils.AccessUtils.Log.Info("_doorDevices dont contain UART_0");
                        return;
                    }
                }
                else if (NumUART == 1)
                {
                    doorType = DoorTypeKimaldi.UART2;
                    if (!_doorDevices.Contains(doorType))
                    {
                        AccessUtils.AccessUtils.Log.Info("_doorDevices dont contain UART_1");
                        return;
                    }
                }
                else
                {
                    AccessUtils.AccessUtils.Log.Info("return end!!");
                    return;
                }
                // Exceptions from a parser that does not catch its own errors are caught below,
                // and the event is then raised with number10H still "-1".
                try
                {
                    // EM readers: ParseMessageRS232_Data10H extracts the number and catches its
                    // own errors (returning 0). allData is then overwritten with the decimal
                    // number, so the hex text it produced is not sent.
                    if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.RFID_EM)
                    {
                        number10H = ParseMessageRS232_Data10H(Data, out allData).ToString();
                        AccessUtils.AccessUtils.Log.Info("number10H for RFID_EM uart : " + number10H);
                        allData = number10H;
                    }
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.MAGSTRIPE)
                    {
                        // Takes the text after the first ';' without the last character. For
                        // ";12345=67?" it takes "12345=67", and the parser then cuts at '=' to get
                        // 12345. With no ';' the index is -1, so everything except the last
                        // character is kept.
                        int index = Data.IndexOf(';');
                        string trackData = Data.Substring(index+1, Data.Length - index - 2);

                        number10H = ParseMessageMagstripe(trackData, out allData).ToString();
                        allData = number10H;
                        AccessUtils.AccessUtils.Log.Info("number10H for Magstripe uart : " + number10H);
                    }
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.RFID_MIFARE)
                    {
                        // Mifare frames: the characters between one leading and three trailing
                        // characters are read as hex; a malformed frame yields 0 rather than an
                        // exception.
                        number10H = ParseMessageRS232_Data10HMifare(Data).ToString();
                        allData = number10H;
                        AccessUtils.AccessUtils.Log.Info("number10H for mifare uart : " + number10H);
                    }
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.RFID_MIFARE_PROMAG)
                    {
                        try
                        {

                            // Reads the hex between one leading and three trailing characters,
                            // keeps its lowest 24 bits and appends the byte 10001000. The result
                            // is (n & 0xFFFFFF) * 256 + 136, so hex ABCDEF gives 0xABCDEF88. A
                            // value under 2^23 has fewer than 24 binary digits, so Substring
                            // throws and no event is raised.
                            string number = Data.Substring(1, Data.Length - 4);
                            UInt64 parsedToInt = Convert.ToUInt64(number, 16);
                            string numberBinary = Convert.ToString((long)parsedToInt,2);

                            string finalNumberBinary = numberBinary.Substring(numberBinary.Length - 24);
                            finalNumberBinary = finalNumberBinary + "10001000";
                            number10H = Convert.ToInt64(finalNumberBinary, 2).ToString();
                            allData = number10H;
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.BARCODE)
                    {
                        // Barcodes keep their text form (leading 'F' stripped, at most 13
                        // characters) instead of being converted to a number.
                        number10H = ParseBarcode(Data);
                        allData = number10H;
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Info("final else");
                        // The remaining reader types have no serial parser here, so their data is
                        // dropped without an event.
                        return;
                    }
                    try
                    {
                        // This block only writes a log line; the event itself is raised after the
                        // outer catch.
                        AccessUtils.AccessUtils.Log.Info("calling CardVerifyKimaldi");
                    }
                    catch (Exception) {}
                }
                catch (Exception error)
                {
                    AccessUtils.AccessUtils.Log.Info("Error on _kimaldiControl_AnsInputUART", error);
                }
                // Reached for every reader type that did not return early, including after a
                // caught parse error, so the receiver may get "-1" as the number.
                base.CardVerifyKimaldi(this, new CardVerifyKimaldiEventArgs(idDevice, _name, _ip, doorType, number10H, allData,_idDevice));
            }
            catch (Exception error)
            {
                AccessUtils.AccessUtils.Log.Error("Error on _kimaldiControl_AnsInputUART", error);
            }
        }

        /// <summary>
        /// UDP track reading: the sender is resolved to a device id before shared handling.
        /// </summary>
        private void _kimaldiControl_OnTrackUDP(byte uiAppId, byte uiNodeId, string Track)
        {
            TTLReceived(Track, GetIdDevice(uiAppId, uiNodeId));
        }

        /// <summary>
        /// TCP track reading, credited to this connector's own id.
        /// </summary>
        public void _kimaldiControl_OnTrack(string Track)
        {
            TTLReceived(Track, _idDevice);
        }

        /// <summary>
        /// Handles a reading from a TTL reader port. A leading '*' selects TTL1 and '#' selects
        /// TTL2; each must be present in _doorDevices. The rest of the track is parsed by the
        /// door's reader type into a decimal card number for CardVerifyKimaldi. Each branch returns
        /// without an event if its own conversion fails.
        /// </summary>
        private void TTLReceived(string Track, string idDevice)
        {
            try
            {
                AccessUtils.AccessUtils.Log.Info("TTL receive!!! " + Track);
                string allNumber = string.Empty;
                string allData = string.Empty;
                string number10H = "-1";

                DoorTypeKimaldi doorType = DoorTypeKimaldi.Unknown;
                if ((Track.StartsWith("*")))
                {
                    doorType = DoorTypeKimaldi.TTL1;
                    if (!_doorDevices.Contains(doorType))
                    {
                        AccessUtils.AccessUtils.Log.Info("Track.StartsWith * - return: doortype:  " + doorType);
                        return;
                    }
                }
                else if ((Track.StartsWith("#")))
                {
                    doorType = DoorTypeKimaldi.TTL2;
                    if (!_doorDevices.Contains(doorType))
                    {
                        AccessUtils.AccessUtils.Log.Info("Track.StartsWith # - return: doortype:  " + doorType);
                        return;
                    }
                }
                else
                {
                    // A track with no prefix is treated as TTL1 without checking _doorDevices, and
                    // its first character is still dropped by most of the branches below.
                    doorType = DoorTypeKimaldi.TTL1;
                    AccessUtils.AccessUtils.Log.Info("Track.StartsWith Nothing - return: ");
                }

                try
                {
                    AccessUtils.AccessUtils.Log.Info("start");
                    if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.RFID_EM)
                    {
                        try
                        {
                            AccessUtils.AccessUtils.Log.Info("***** RFID_EM *****");
                            // Drops the prefix, reads the rest as decimal, writes it in hex (no
                            // leading zeros), removes the first two hex digits and parses the
                            // remainder back as decimal. For "*42962018638" the hex is
                            // "A00BC614E", so "0BC614E" remains, giving 12345678.
                            allNumber = Track.Remove(0, 1);
                            AccessUtils.AccessUtils.Log.Info("allNumber: " + allNumber);
                            allData = Convert.ToInt64(allNumber).ToString("X");
                            AccessUtils.AccessUtils.Log.Info("allData: " + allData);
                            allData = allData.Substring(2, allData.Length - 2); //removes the vendor id 
                            AccessUtils.AccessUtils.Log.Info("allData: " + allData);
                            long num = long.Parse(allData, System.Globalization.NumberStyles.HexNumber);
                            number10H = num.ToString();
                            AccessUtils.AccessUtils.Log.Info("number10H: " + number10H);

                            allData = number10H;
                        }
                        catch (Exception error)
                        {

                            AccessUtils.AccessUtils.Log.Error(error.Message, error);
                            AccessUtils.AccessUtils.Log.Info("return conversion EM");
                            return;
                        }
                    }
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.RFID_MIFARE)
                    {
                        try
                        {
                            AccessUtils.AccessUtils.Log.Info("***** RFID_Mifare *****");
                            // Removes every '#' and '*' anywhere in the track, not only the
                            // prefix, then round-trips through long, which strips leading zeros
                            // ("*000123" becomes "123").
                            Track = Track.Replace("#", "").Replace("*", "");
                            allNumber = Track;
                            number10H = Convert.ToInt64(allNumber).ToString();
                            allData = number10H;
                        }
                        catch
                        {
                            AccessUtils.AccessUtils.Log.Info("return");
                            return;
                        }
                    }
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.MAGSTRIPE)
                    {
                        try
                        {
                            AccessUtils.AccessUtils.Log.Info("***** Magstripe *****");
                            // Drops the prefix, then ParseMessageMagstripe cuts the track at '='
                            // and parses the digits before it as decimal.
                            allNumber = Track.Remove(0, 1);
                            AccessUtils.AccessUtils.Log.Info("allNumber:  " + allNumber);
                            number10H = ParseMessageMagstripe(allNumber, out allData).ToString();
                            allData = number10H;

                            AccessUtils.AccessUtils.Log.Info("+++++ Magstripe +++++");
                        }
                        catch
                        {
                            AccessUtils.AccessUtils.Log.Info("return");
                            return;
                        }
                    }
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.BARCODE)
                    {
                        try
                        {
                            AccessUtils.AccessUtils.Log.Info("***** Barcode *****");
                            // Drops the prefix and normalises through ParseBarcode, which removes
                            // a further leading 'F' if present.
                            allNumber = Track.Remove(0, 1);
                            number10H = ParseBarcode(allNumber);
                            allData = number10H;
                        }
                        catch
                        {
                            AccessUtils.AccessUtils.Log.Info("return");
                            return;
                        }
                    }
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.RFID_H10302)
                    {
                        try
                        {
                            AccessUtils.AccessUtils.Log.Info("***** RFID_H10302 *****");
                            // The digits after the prefix are read as a decimal long but treated
                            // digit by digit as octal by ConvertOctalToH10302. Because of the long
                            // conversion, leading zeros are lost before that step.
                            allNumber = Track.Remove(0, 1);
                            long octalValue = Convert.ToInt64(allNumber);
                            number10H = ConvertOctalToH10302(octalValue).ToString();
                            allData = number10H;
                            AccessUtils.AccessUtils.Log.Debug("KimaldiConnector - Tag Number: " + number10H);
                        }
                        catch
                        {
                            AccessUtils.AccessUtils.Log.Info("return");
                            return;
                        }
                    }
                    else if ((ReaderTypeKimaldi)_doorDevices[doorType] == ReaderTypeKimaldi.RFID_MIFARE_PROMAG)
                    {
                        try
                        {
                            AccessUtils.AccessUtils.Log.Info("***** RFID_Mifare_Promag *****");
                            // Same 24-bit rule as the serial PROMAG branch, but the input is
                            // decimal. For example 1193046 is 0x123456, which becomes 0x12345688 =
                            // 305419912. Numbers below 2^23 make the 24-character Substring throw,
                            // so the method returns without an event.
                            allNumber = Track.Remove(0, 1);
                            long number = Convert.ToInt64(allNumber);
                            string numberBinary = Convert.ToString(number,2);

                            string finalNumberBinary = numberBinary.Substring(numberBinary.Length - 24);
                            finalNumberBinary = finalNumberBinary + "10001000";
                            number10H = Convert.ToInt64(finalNumberBinary, 2).ToString();
                            allData = number10H;
                        }
                        catch
                        {
                            AccessUtils.AccessUtils.Log.Info("return");
                            return;
                        }
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Info("None reader return");
                        return;
                    }
                }
                catch (Exception error)
                {
                    // Logs every intermediate value for diagnosis. Execution then continues to the
                    // event below with whatever values were set before the exception.
                    AccessUtils.AccessUtils.Log.Info("error _kimaldiControl_OnTrack", error);
                    AccessUtils.AccessUtils.Log.Info("allNumber:  " + allNumber);
                    AccessUtils.AccessUtils.Log.Info("number10H:  " + number10H);
                    AccessUtils.AccessUtils.Log.Info("allData:  " + allData);
                    AccessUtils.AccessUtils.Log.Info("Track:  " + Track);
                }

                // Raised once per track that was not rejected by an early return, with the
                // resolved device id as well as this connector's own id.
                base.CardVerifyKimaldi(this, new CardVerifyKimaldiEventArgs(idDevice, _name, _ip, doorType, number10H, allData, _idDevice));

            }
            catch (Exception error)
            {
                AccessUtils.AccessUtils.Log.Info("error _kimaldiControl_OnTrack 2", error);
            }
        }

        /// <summary>
        /// Keeps the digits before the first '=' (all of them when there is none), parses them as
        /// decimal and returns the number. Its hex form goes to allData: "12345=6789" returns 12345
        /// with allData "3039". A non-numeric prefix throws to the caller.
        /// </summary>
        private long ParseMessageMagstripe(string dataFromReader, out string allData)
        {
            long number10H = -1;
            int separatorIndex = dataFromReader.IndexOf('=');
            
            AccessUtils.AccessUtils.Log.Info("***ParseMessageMagstripe***");
            if (separatorIndex != -1)
            {
                int len = dataFromReader.Length - separatorIndex;
                AccessUtils.AccessUtils.Log.Info("len   " + len);
                dataFromReader = dataFromReader.Remove(separatorIndex, len);
            }
            AccessUtils.AccessUtils.Log.Info("end if");

            number10H = Convert.ToInt64(dataFromReader);
            AccessUtils.AccessUtils.Log.Info("number10H   " + number10H);

            allData = number10H.ToString("X");

            AccessUtils.AccessUtils.Log.Info("+++ParseMessageMagstripe+++");
            return number10H;
        }

        /// <summary>
        /// Reads each decimal digit of the number as an octal digit, 3 bits each. It keeps the last
        /// 37 bits (left-padding with zeros when shorter), then drops the first and last bit,
        /// leaving a 35-bit value. For example, 17 gives "001111"; padded to 37 bits with both ends
        /// removed, this leaves 7, which is (15 &gt;&gt; 1).
        /// </summary>
        private long ConvertOctalToH10302(long numberFromReader)
        {
            StringBuilder binary = new StringBuilder();
            string octal = Convert.ToString(numberFromReader);
            for (int i = 0; i < octal.Length; i++)
            {
                int octalBit = int.Parse(octal[i].ToString());
                binary.Append(Get3BitString(octalBit));
            }
            // Longer bit strings lose their highest bits, so only the last 37 bits (about 13 octal
            // digits) count toward the result.
            if (binary.Length > 37)
                binary.Remove(0, binary.Length - 37);
            if (binary.Length < 37)
            {
                int diff = 37 - binary.Length;
                for (int i = 0; i < diff; i++)
                {
                    binary.Insert(0, "0");
                }
            }
            //remove first and last bits - parity
            binary.Remove(0, 1);
            // With the leading bit already removed, this drops the lowest bit; the remaining 35
            // bits are parsed as an unsigned binary number.
            binary.Remove(binary.Length - 1, 1);
            long number = Convert.ToInt64(binary.ToString(), 2);
            return number;
        }

        /// <summary>
        /// Left-pads the binary form of a digit to three characters: 5 gives "101" and 2 gives
        /// "010".
        /// </summary>
        private string Get3BitString(int number)
        {
            StringBuilder bits = new StringBuilder();
            bits.Append(Convert.ToString(number, 2));
            if (bits.Length < 3)
            {
                int diff = 3 - bits.Length;
                for (int i = 0; i < diff; i++)
                {
                    bits.Insert(0, "0");
                }
            }
            return bits.ToString();
        }

        /// <summary>
        /// Decimal text to hex, left-padded to 10 hex characters; the first two characters are read
        /// and logged, and the rest after the _cardType offset is parsed as the card number. For
        /// example, 305419896 becomes "12345678", then "0012345678"; with a _cardType value of 2 it
        /// parses "12345678" back to 305419896. Conversion errors propagate to the caller.
        /// </summary>
        private long ParseMessageTTL_Data10H(string dataFromReader, out string allData)
        {
            string strDataType = string.Empty;
            string versionCode = string.Empty;
            string customerCode = string.Empty;

            //Get Data type , version code and customer code

            AccessUtils.AccessUtils.Log.Info("dataFromReader: " + dataFromReader);
            long dataLong = Convert.ToInt64(dataFromReader);
            AccessUtils.AccessUtils.Log.Info("number: " + dataLong);
            allData = dataLong.ToString("X");
            AccessUtils.AccessUtils.Log.Info("allData : " + allData);

            // Padding makes the fixed character positions that follow line up even for small
            // numbers.
            if (allData.Length < 10)
            {
                int diff = 10 - allData.Length;
                for (int i = 0; i < diff; i++)
                {
                    allData = "0" + allData;
                }
            }

            versionCode = allData.Substring(0, 1);
            AccessUtils.AccessUtils.Log.Info("versionCode: " + versionCode);

            customerCode = allData.Substring(1, 1);
            AccessUtils.AccessUtils.Log.Info("customerCode: " + customerCode);
            //Get data10H
            strDataType = allData.Substring((int)_cardType);

            // Parses the characters from the _cardType offset onwards as hex; an offset beyond the
            // string throws.
            return Int64.Parse(strDataType, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Takes ten characters after the first one of the frame, reads and discards the first two
        /// of them, and parses the characters from the _cardType offset as hex. Any failure (frame
        /// shorter than 11 characters, bad hex, offset out of range) returns 0 with allData "0"
        /// instead of throwing.
        /// </summary>
        private long ParseMessageRS232_Data10H(string dataFromReader, out string allData)
        {
            string strDataType = string.Empty;
            string versionCode = string.Empty;
            string customerCode = string.Empty;
            
            allData = "0";
            long number10H = 0;

            try
            {
                // The first character of the frame is skipped and exactly ten follow; anything
                // after those ten is ignored.
                allData = dataFromReader.Substring(1, 10);
                versionCode = allData.Substring(0, 1);
                customerCode = allData.Substring(1, 1);
                //Get data10H
                strDataType = allData.Substring((int)_cardType);

                number10H = Int64.Parse(strDataType, System.Globalization.NumberStyles.HexNumber);

            }
            catch (Exception error)
            {
                // A failed read is reported as card 0, so the caller still raises the verification
                // event with that value.
                number10H = 0;
                allData = "0";

                LogMessage("error on ParseMessageRS232_Data10HMifare!! ", error);
            }

            return number10H;
        }

        /// <summary>
        /// Parses the hex between one leading and three trailing characters of the frame. For a
        /// 9-character frame whose middle is "1A2B3", the result is 107187. Any error, including a
        /// frame shorter than 4 characters, returns 0 after logging.
        /// </summary>
        private long ParseMessageRS232_Data10HMifare(string dataFromReader)
        {
            string allNumber = "0";
            long number10H = 0;
            LogMessage("received data from RS232 reader : " + dataFromReader);
            try
            {
                allNumber = dataFromReader.Substring(1, dataFromReader.Length - 4);
                number10H = Int64.Parse(allNumber, System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception error)
            {
                allNumber = "0";
                number10H = 0;

                LogMessage("error on ParseMessageRS232_Data10HMifare!! ", error);
            }

            return number10H;
        }

        /// <summary>
        /// UDP node timeout: logs the node and records 0 for the device id resolved from the
        /// app/node pair; it does not change Connected.
        /// </summary>
        private void _kimaldiControl_NodeTimeOutUDP(byte uiAppId, byte uiNodeId)
        {
            AccessUtils.AccessUtils.Log.Warn("NodeTimeOut on device node : " + uiAppId + "." + uiNodeId);
            int result = 0;
            AccessUtils.AccessUtils.Log.Info("result SetUpBIOMAX2(" + uiAppId +"." + uiNodeId + ") :" + result);
            // An unknown node resolves to "0", which adds a "0" entry to the table.
            _nodeTimeOutResults[GetIdDevice(uiAppId, uiNodeId)] = result;
        }

        /// <summary>
        /// TCP node timeout: marks the connector disconnected. The next ping cycle runs the link
        /// test and reconnects if the test fails.
        /// </summary>
        internal void _kimaldiControl_NodeTimeOut()
        {
            try
            {
                LogMessage("NodeTimeOut on device node : " + IdDevice);
                this.Connected = false;
            }
            catch (Exception error)
            {
                LogMessage("NodeTimeOut on device node error: " + IdDevice, error);
            }
        }

        #endregion

        /// <summary>
        /// Fixed remote port used by OpenPortTCP.
        /// </summary>
        private int RemotePort()
        {
            return 1001;
        }

        /// <summary>
        /// Local port value passed to OpenPortTCP.
        /// </summary>
        private int LocalPort()
        {
            return 0;
        }

        /// <summary>
        /// Opens the selected transport, attaches the SDK event handlers, sets up the node or
        /// nodes, and (re)starts the ping timer. It returns _connected, which is set to true only
        /// after every step succeeds. Any failure sets ErrorOpeningClosingCon, raises
        /// ErrorConnectingDevice with the message, and returns without starting the timer. The ping
        /// handler also calls it to reconnect.
        /// </summary>
        public override bool ConnectEthernet()
        {
            this.Connected = false;
            try
            {
                this.LogMessage("Try connect device ip : " + _ip);
                if (_kimaldiUdpCommunication)
                {
                    // UDP uses the fixed port 6001; TCP uses RemotePort and LocalPort.
                    _result = _kimaldiControlUDP.OpenPortUDP(_ip, 6001);
                }
                else
                {
                    _result = _kimaldiControl.OpenPortTCP(_ip, this.RemotePort(), this.LocalPort());
                }

                // A non-zero open code aborts before any handler is attached.
                if (_result != 0)
                {
                    throw new Exception("Error Code Open Port : " + _result);
                }
                LogMessage("open port ip : " + _ip + " result : " + _result); 

                ArrayList results = new ArrayList();

                if (_kimaldiUdpCommunication)
                {
                    // Each handler is removed before being added. Connecting again on the same
                    // client therefore leaves a single subscription, and each event is handled
                    // once.
                    _kimaldiControlUDP.AnsInputUART -= new BioKSP.AnsInputUARTEventHandler(_kimaldiControl_AnsInputUARTUDP);
                    _kimaldiControlUDP.AnsInputUART += new BioKSP.AnsInputUARTEventHandler(_kimaldiControl_AnsInputUARTUDP);
                    _kimaldiControlUDP.OnTrack -= new BioKSP.OnTrackEventHandler(_kimaldiControl_OnTrackUDP);
                    _kimaldiControlUDP.OnTrack += new BioKSP.OnTrackEventHandler(_kimaldiControl_OnTrackUDP);
                    _kimaldiControlUDP.NodeTimeOut -= new BioKSP.NodeTimeOutEventHandler(_kimaldiControl_NodeTimeOutUDP);
                    _kimaldiControlUDP.NodeTimeOut += new BioKSP.NodeTimeOutEventHandler(_kimaldiControl_NodeTimeOutUDP);
                    _kimaldiControlUDP.OnDigitalInput -= new BioKSP.OnDigitalInputEventHandler(_kimaldiControl_OnDigitalInputUDP);
                    _kimaldiControlUDP.OnDigitalInput += new BioKSP.OnDigitalInputEventHandler(_kimaldiControl_OnDigitalInputUDP);
                    _kimaldiControlUDP.AnsHotReset -= new BioKSP.AnsHotResetEventHandler(_kimaldiControl_AnsHotResetUDP);
                    _kimaldiControlUDP.AnsHotReset += new BioKSP.AnsHotResetEventHandler(_kimaldiControl_AnsHotResetUDP);

                    // Every configured node is set up; a failure on one node is only recorded in
                    // results, so the connection succeeds as long as at least one node succeeds.
                    foreach (string key in _kspIdDevRelations.Keys)
                    {
                        KSPAdress address = (KSPAdress)_kspIdDevRelations[key];
                        int resultH = _kimaldiControlUDP.SetUpBIOMAX2(address.AppId, address.NodeId, 0, "");
                        LogMessage("result SetUpBIOMAX2 " + address.AppId + "." + address.NodeId + " = " + resultH);
                        results.Add(resultH);
                    }
                }
                else
                {
                    _kimaldiControl.AnsInputUART -= new BioNet.AnsInputUARTEventHandler(_kimaldiControl_AnsInputUART);
                    _kimaldiControl.AnsInputUART += new BioNet.AnsInputUARTEventHandler(_kimaldiControl_AnsInputUART);
                    _kimaldiControl.OnTrack -= new BioNet.OnTrackEventHandler(_kimaldiControl_OnTrack);
                    _kimaldiControl.OnTrack += new BioNet.OnTrackEventHandler(_kimaldiControl_OnTrack);
                    _kimaldiControl.NodeTimeOut -= new BioNet.NodeTimeOutEventHandler(_kimaldiControl_NodeTimeOut);
                    _kimaldiControl.NodeTimeOut += new BioNet.NodeTimeOutEventHandler(_kimaldiControl_NodeTimeOut);
                    _kimaldiControl.OnDigitalInput -= new BioNet.OnDigitalInputEventHandler(_kimaldiControl_OnDigitalInput);
                    _kimaldiControl.OnDigitalInput += new BioNet.OnDigitalInputEventHandler(_kimaldiControl_OnDigitalInput);
                    _kimaldiControl.AnsHotReset -= new BioNet.AnsHotResetEventHandler(_kimaldiControl_AnsHotReset);
                    _kimaldiControl.AnsHotReset += new BioNet.AnsHotResetEventHandler(_kimaldiControl_AnsHotReset);
                    _kimaldiControl.TCPClose -= new EventHandler(_kimaldiControl_TCPClose);
                    _kimaldiControl.TCPClose += new EventHandler(_kimaldiControl_TCPClose);

                    // TCP has a single node, so one setup result decides success.
                    results.Add(_kimaldiControl.SetUpBiomax2(0));
                }

                // Fails only when every setup result is an error. The port is then closed so a
                // later attempt starts from a closed state.
                if (ExistsErrorsInAll(results))
                {
                    if (_kimaldiUdpCommunication)
                    {
                        _kimaldiControlUDP.ClosePort();
                    }
                    else
                    {
                        _kimaldiControl.ClosePort();
                    }
                    throw new Exception("Error Code Setup BioMax : " + _result);
                }

                // Stop then Start restarts the interval, so the first ping comes a full minute
                // after a successful connect.
                _kimaldiPing.Stop();
                _kimaldiPing.Start();

                _connected = true;
            }
            catch (Exception error)
            {
                // Error details include the exception message and its source, shown through the
                // base error event.
                _lastError = LastError.ErrorOpeningClosingCon;
                _lastErrorString = this.GetStringFromLastError() + "\n" + error.Message + "\nSource : " + error.Source;
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
            return _connected;
        }



        /// <summary>
        /// Returns true only when every result is an error, treating 0 and 10 as success. For [5,
        /// 0] one of two fails, so it returns false; for [5, 7] it returns true. An empty list
        /// gives true (0 &gt;= 0), and a value that cannot be converted makes it return false.
        /// </summary>
        private bool ExistsErrorsInAll(ArrayList results)
        {
            try
            {
                int countNotOk = 0;
                for (int i = 0; i < results.Count; i++)
                {
                    if ((Convert.ToInt32(results[i]) != 0) && Convert.ToInt32(results[i]) != 10)
                        countNotOk++;
                }

                if (countNotOk >= results.Count)
                    return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Same rule over a Hashtable's values. The foreach unboxes each value as int, so a non-int
        /// value throws; the catch then turns that into false.
        /// </summary>
        private bool ExistsErrorsInAll(Hashtable results)
        {
            try
            {
                int countNotOk = 0;

                foreach (int value in results.Values)
                {
                    if ((value != 0) && value != 10)
                        countNotOk++;
                }

                if (countNotOk >= results.Count)
                    return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Closes the active transport's port and stops the ping so it cannot reconnect behind the
        /// caller. An exception sets ErrorClosingCon, raises the error event and returns false.
        /// </summary>
        public override bool Disconnect()
        {
            try
            {
                if (_kimaldiUdpCommunication)
                {
                    _kimaldiControlUDP.ClosePort();
                }
                else
                {
                    _kimaldiControl.ClosePort();
                }
                _kimaldiPing.Stop();
                _connected = false;
                return true;
            }
            catch (Exception)
            {
                _lastError = LastError.ErrorClosingCon;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
            return false;
        }

        /// <summary>
        /// Sends a hot reset to the node mapped to the given id. The device's reset answer later
        /// reaches the AnsHotReset handlers, which report the device as connected. A non-zero code
        /// becomes an exception and is reported as NoDeviceFound.
        /// </summary>
        public override bool Restart(string idDevices)
        {
            try
            {
                // An unknown id only logs a warning and returns false, without raising the error
                // event.
                if (_kspIdDevRelations.ContainsKey(idDevices))
                {
                    KSPAdress address = (KSPAdress)_kspIdDevRelations[idDevices];

                    if (_kimaldiUdpCommunication)
                    {
                        _result = _kimaldiControlUDP.HotReset(address.AppId,address.NodeId);
                    }
                    else
                    {
                        // Over TCP the looked-up address is not needed; the reset goes to the
                        // single connected node.
                        _result = _kimaldiControl.HotReset();
                    }
                    if (_result != 0)
                    {
                        throw new Exception();
                    }
                    return true;
                }
                else
                {
                    AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevices : " + idDevices);
                    return false;
                }
            }
            catch (Exception)
            {
                _lastError = LastError.NoDeviceFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
            return false;
        }

        /// <summary>
        /// Public entry for relay pulses, also used by the button logic in DigitalInputReceive with
        /// a delay of 20.
        /// </summary>
        public override bool UnlockDoor(string idDevices, int delay, int doorNumber, bool manualClosing)
        {
            return PerformUnlockDoor(idDevices, delay, doorNumber, true, manualClosing);
        }

        /// <summary>
        /// Pulses relay doorNumber (1–4) for delay (0–255) on the node mapped to idDevices. A door
        /// number of -1 returns false without a device call, and an unknown id logs a warning and
        /// returns false. An out-of-range argument or a non-zero SDK code ends in the catch, which
        /// sets ErrorCommandDevice, logs it and returns false without raising the error event.
        /// </summary>
        private bool PerformUnlockDoor(string idDevices, int delay, int doorNumber, bool initTimers, bool manualClosing)
        {
            try
            {
                LogMessage("Going unlock door number : " + doorNumber + " initTimer : " + initTimers.ToString() + " delay " + delay);
                if (doorNumber != -1)
                {
                    // Door numbers outside 1–4 are rejected before reaching the SDK.
                    if (doorNumber > 4 || doorNumber < 1)
                    {
                        throw new Exception();
                    }
                    // The delay must fit in a byte, because both SDK calls take it as one.
                    if ((delay > 255) || (delay < 0))
                    {
                        throw new Exception();
                    }
                    // The SDK numbers relays from 0, so door 1 becomes relay 0.
                    doorNumber--;
                    if (_kspIdDevRelations.ContainsKey(idDevices))
                    {
                        // The link check is held off while the relay command runs; every exit path
                        // below restarts the timer.
                        _kimaldiPing.Stop();

                        KSPAdress address = (KSPAdress)_kspIdDevRelations[idDevices];

                        if (_kimaldiUdpCommunication)
                        {
                            _result = _kimaldiControlUDP.ActivateRelay(address.AppId, address.NodeId, Convert.ToByte(doorNumber), Convert.ToByte(delay));
                        }
                        else
                        {
                            _result = _kimaldiControl.ActivateRelay(Convert.ToByte(doorNumber), Convert.ToByte(delay));
                        }
                        LogMessage("$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$$Activated relay : " + doorNumber + " and delay "  + delay + " result : " + _result);
                        
                        if (_result != 0)
                        {
                            _kimaldiPing.Stop();
                            _kimaldiPing.Start();
                            throw new Exception();
                        }
                        _kimaldiPing.Stop();
                        _kimaldiPing.Start();
                        return true;
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevice :" + idDevices);
                        return false;
                    }
                }
                return false;
            }
            catch
            {
                // Reached for both validation failures and SDK errors, so the timer restart here
                // covers the paths that never reached the relay call.
                _kimaldiPing.Stop();
                _kimaldiPing.Start();
                _lastError = LastError.ErrorCommandDevice;
                _lastErrorString = this.GetStringFromLastError();
                LogMessage(_lastErrorString);
            
            }
            return false;
        }

        /// <summary>
        /// Same checks and relay call as PerformUnlockDoor, with its own log text.
        /// </summary>
        private bool ForceUnlockDoor(string idDevices, int delay, int doorNumber)
        {
            try
            {
                LogMessage("Going FORCE unlock door number : " + doorNumber + " initTimer : delay " + delay);
                if (doorNumber != -1)
                {
                    if (doorNumber > 4 || doorNumber < 1)
                    {
                        throw new Exception();
                    }
                    if ((delay > 255) || (delay < 0))
                    {
                        throw new Exception();
                    }
                    doorNumber--;
                    if (_kspIdDevRelations.ContainsKey(idDevices))
                    {
                        _kimaldiPing.Stop();

                        KSPAdress address = (KSPAdress)_kspIdDevRelations[idDevices];

                        if (_kimaldiUdpCommunication)
                        {
                            _result = _kimaldiControlUDP.ActivateRelay(address.AppId, address.NodeId, Convert.ToByte(doorNumber), Convert.ToByte(delay));
                        }
                        else
                        {
                            _result = _kimaldiControl.ActivateRelay(Convert.ToByte(doorNumber), Convert.ToByte(delay));
                        }
                        LogMessage("################################# Activated relay : " + doorNumber + " and delay " + delay + " result : " + _result);

                        if (_result != 0)
                        {
                            _kimaldiPing.Stop();
                            _kimaldiPing.Start();
                            throw new Exception();
                        }
                        _kimaldiPing.Stop();
                        _kimaldiPing.Start();
                        return true;
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevice :" + idDevices);
                        return false;
                    }
                }
                return false;
            }
            catch
            {
                _kimaldiPing.Stop();
                _kimaldiPing.Start();
                _lastError = LastError.ErrorCommandDevice;
                _lastErrorString = this.GetStringFromLastError();
                LogMessage(_lastErrorString);

            }
            return false;
        }

        /// <summary>
        /// Linear search through the relations for the first id whose address matches both app and
        /// node. Returns "0" (after logging) when none matches, so callers never receive null.
        /// </summary>
        private string GetIdDevice(byte appId, byte nodeId)
        {
            foreach (string key in _kspIdDevRelations.Keys)
            {
                KSPAdress address = (KSPAdress)_kspIdDevRelations[key];
                if (address.AppId == appId && address.NodeId == nodeId) return key;
            }
            LogMessage("unable to get idDevice for appid : " + appId + " nodeid : " + nodeId);
            return "0";
        }

        /// <summary>
        /// Runs on a timer thread every minute. UDP mode only logs. In TCP mode it tests the link
        /// and sets Connected from the result. On failure it clears crash info, closes the port,
        /// replaces the BioNet client and calls ConnectEthernet, which attaches the handlers to the
        /// new client and restarts this timer. Exceptions are logged only.
        /// </summary>
        private void _kimaldiPing_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                LogMessage("Ping " + IdDevice);
                int linkResult = 0;
                if (_kimaldiUdpCommunication)
                {
                }
                else
                {
                    // A zero result means the node answered, and the connector is marked connected
                    // again even after a node timeout.
                    linkResult = _kimaldiControl.TestNodeLink();
                    if (linkResult == 0)
                    {
                        LogMessage("Ping " + IdDevice + " connected");
                        this.Connected = true;
                    }
                    else
                    {
                        LogMessage("Ping " + IdDevice + " disconnected");
                        this.Connected = false;
                        LogMessage("Ping " + IdDevice + " try cleanning");
                        // The clear and close results are only logged; the reconnect is attempted
                        // whatever they return.
                        byte clearResult = _kimaldiControl.ClearCrashInfo();
                        byte closeResult = _kimaldiControl.ClosePort();
                        LogMessage("Ping " + IdDevice + " try to connect " + clearResult + " " + closeResult);
                        // A fresh client is used instead of reopening the old one; ConnectEthernet
                        // subscribes the handlers to it.
                        _kimaldiControl = new BioNet();
                        bool reconnected = ConnectEthernet();
                        if (reconnected)
                        {
                            LogMessage("Ping " + IdDevice + " disconnected, reconnected");
                            this.Connected = true;
                        }
                        else
                        {
                            LogMessage("Ping " + IdDevice + " disconnected, not reconnected: " + reconnected);
                            this.Connected = false;
                        }
                    }
                }
            }
            catch(Exception error)
            {
                LogMessage("error on _kimaldiPing_Elapsed ", error);
            }
        
        }

        /// <summary>
        /// Creates one entry per relation key, each starting at 0; the ContainsKey check keeps Add
        /// from throwing on a duplicate key.
        /// </summary>
        private Hashtable BuildNodeTimeOutResults(Hashtable kspRelations)
        {
            Hashtable nodeTimeOuts = new Hashtable();
            foreach (string key in kspRelations.Keys)
            {
                if (!nodeTimeOuts.ContainsKey(key))
                    nodeTimeOuts.Add(key, 0);
            }
            return nodeTimeOuts;
        }

        /// <summary>
        /// Sets every recorded value back to 0; any exception is logged rather than thrown.
        /// </summary>
        private void ResetNodeTimeOutResults()
        {
            try
            {
                foreach (int key in _nodeTimeOutResults.Keys)
                {
                    _nodeTimeOutResults[key] = 0;
                }
            }
            catch (Exception error)
            {
                LogMessage("Error reseting NodeTimeOuts ", error);
            }
        }
        
        /// <summary>
        /// No fingerprint reader is driven here: the thrown exception goes straight to the catch,
        /// which reports ErrorOpeningClosingCon through the error event and returns an empty
        /// string.
        /// </summary>
        public override string ReadFingerPrint()
        {
            try
            {               
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ErrorOpeningClosingCon;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Same unsupported pattern, returning an empty DataTable instead of null so callers can
        /// enumerate it.
        /// </summary>
        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ErrorOpeningClosingCon;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return new DataTable();
            }
        }

        /// <summary>
        /// Turns relay doorNumber (1–4) on or off on the node mapped to idDevice. It follows the
        /// same rules as PerformUnlockDoor: -1 or an unknown id returns false, the SDK's zero-based
        /// relay numbering applies, the ping pauses during the call, and failures set
        /// ErrorCommandDevice and log without raising the error event.
        /// </summary>
        public override bool SwitchRelay(string idDevice, int doorNumber, bool activate)
        {
            try
            {
                LogMessage("Going switch " + activate.ToString() + " door number : " + doorNumber);
                if (doorNumber != -1)
                {
                    if (doorNumber > 4 || doorNumber < 1)
                    {
                        throw new Exception();
                    }
                    doorNumber--;

                    if (_kspIdDevRelations.ContainsKey(idDevice))
                    {
                        _kimaldiPing.Stop();
                        KSPAdress address = (KSPAdress)_kspIdDevRelations[idDevice];

                        if (_kimaldiUdpCommunication)
                        {
                            _result = _kimaldiControlUDP.SwitchRelay(address.AppId, address.NodeId, Convert.ToByte(doorNumber), activate);
                        }
                        else
                        {
                            _result = _kimaldiControl.SwitchRelay(Convert.ToByte(doorNumber), activate);
                        }
                        LogMessage("Switched relay : " + doorNumber + " " + activate.ToString() + " with result : " + _result);
                        if (_result != 0)
                        {
                            _kimaldiPing.Stop();
                            _kimaldiPing.Start();
                            throw new Exception();
                        }
                        _kimaldiPing.Stop();
                        _kimaldiPing.Start();
                        return true;
                    }
                    else
                    {
                        AccessUtils.AccessUtils.Log.Warn("_kspIdDevRelations dont contain idDevice :" + idDevice);
                        return false;
                    }
                }
                return false;
            }
            catch
            {
                _kimaldiPing.Stop();
                _kimaldiPing.Start();
                _lastError = LastError.ErrorCommandDevice;
                _lastErrorString = this.GetStringFromLastError();
                LogMessage(_lastErrorString);

            }
            return false;
        }

        /// <summary>
        /// No helper SDK to initialise: always reports HelperNotFound through the error event and
        /// returns false.
        /// </summary>
        public override bool InitSDK()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Time periods are not stored on this device; the error event is raised, but the method
        /// returns true.
        /// </summary>
        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.SetMachineUserInfoFail;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// No id table is kept here; reports HelperNotFound and returns false.
        /// </summary>
        public override bool RemoveIDFromHashTable(string key)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Firmware can't be queried: the error event is raised and an empty string returned.
        /// </summary>
        public override string FirmwareVersion()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Device time is not set here; reports HelperNotFound and returns false.
        /// </summary>
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true without any device call; card and input events already arrive through the
        /// handlers attached in ConnectEthernet.
        /// </summary>
        public override bool StartRealTimeReads()
        {
            return true;
        }

        /// <summary>
        /// Returns true without any device call; nothing is detached, so the events keep arriving.
        /// </summary>
        public override bool StopRealTimeReads()
        {
            return true;
        }

        /// <summary>
        /// Serial connection is not offered; only ConnectEthernet opens a link.
        /// </summary>
        public override bool ConnectCOM()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Nothing to cancel: reports HelperNotFound and returns false.
        /// </summary>
        public override bool CancelOperation()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// No identify mode: reports HelperNotFound and returns false.
        /// </summary>
        public override bool StartIdentifyMode()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Enrollment is not available: reports HelperNotFound and returns false.
        /// </summary>
        public override bool StartEnroll(int userId, int fingerID)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Enroll data can't be written: reports HelperNotFound and returns false, as does the
        /// template overload below.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Faces are not stored: reports HelperNotFound and returns false.
        /// </summary>
        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// User records are not written to the device; the error event is raised, yet the method
        /// returns true, like the overload below.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// No user store: reports HelperNotFound and returns null, so callers must check for null.
        /// </summary>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            try
            {
                throw new Exception();
            }
            catch 
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns null.
        /// </summary>
        public override DataTable GetAllUserInfo()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, this returns an empty table in the shared
        /// user-information layout rather than null.
        /// </summary>
        public override DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return AccessUtils.AccessUtils.GenerateUserInformationTable();
            }
        }
        
        /// <summary>
        /// Reports HelperNotFound and returns -1.
        /// </summary>
        public override int GetDeviceInfo(int dwInfo)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns false.
        /// </summary>
        public override bool Beep(int delayMS)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true without any device call.
        /// </summary>
        public override bool PlaySound(int index)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true without any device call.
        /// </summary>
        public override bool ClearLCD()
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true; the text is not sent anywhere.
        /// </summary>
        public override bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                return true;
            }
            catch 
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns an empty string.
        /// </summary>
        public override string ProductCode()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns -1.
        /// </summary>
        public override int GetDeviceStatus(int dwInfo)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        /// <summary>
        /// No movement log is read from this device: reports HelperNotFound and returns null.
        /// </summary>
        public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                throw new Exception();
            }
            catch 
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Returns true; nothing is deleted.
        /// </summary>
        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            return true;
        }

        /// <summary>
        /// Reports HelperNotFound and returns null.
        /// </summary>
        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns false.
        /// </summary>
        public override bool ClearAdministrators()
        {
            try
            {
                throw new Exception();
            }
            catch 
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns false.
        /// </summary>
        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns false.
        /// </summary>
        public override bool ClearAllData()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true whatever enable is; no command is sent.
        /// </summary>
        public override bool EnableDevice(bool enable)
        {
            try
            {
                return true;
            }
            catch 
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Reports HelperNotFound; nothing is returned or stored.
        /// </summary>
        public override void SetCardNumber(int index, uint cardNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns false.
        /// </summary>
        public override bool RefreshData()
        {
            try
            {
                throw new Exception();
            }
            catch 
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns false.
        /// </summary>
        public override bool ReleaseMovimentsOnBuffer()
        {
            try
            {
                throw new Exception();
            }
            catch 
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Raises the error event but returns true; the same holds for EnableUser, SetUserGroup,
        /// SetGroupTZ and SetTZInfo below.
        /// </summary>
        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetUserGroup(int enrollNumber, string idGroup,int userGroup)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Raises the error event and returns true, like the scheduleGroup overload below; the
        /// DataTable overload returns true with no event.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {
            return true;
        }

        /// <summary>
        /// The catch raises the error event and then calls GetGeneralLogData, which raises a second
        /// one and returns null, so the result is null.
        /// </summary>
        public override DataTable GetNewRecords()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }
        }

        /// <summary>
        /// The parameterless restart reports HelperNotFound yet returns true; only the id-based
        /// overload resets a node.
        /// </summary>
        public override bool Restart()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// The id-less unlock reports HelperNotFound and returns true; relays are driven only
        /// through the overload that takes a device id.
        /// </summary>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns false.
        /// </summary>
        public override bool ReadCard()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns true.
        /// </summary>
        public override bool SetTimeZone(string idTimeZone,int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns true.
        /// </summary>
        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Throws to the caller instead of reporting through the error event, like the other
        /// NotSupportedException members below.
        /// </summary>
        public override bool SetInBioConfigurations(string door1Name, string door2Name, string door3Name, string door4Name, int door1LockDuration, int door2LockDuration, int door3LockDuration, int door4LockDuration, int door1PunchTime, int door2PunchTime, int door3PunchTime, int door4PunchTime, string door1Sensor, string door2Sensor, string door3Sensor, string door4Sensor, int door1StatusDelay, int door2StatusDelay, int door3StatusDelay, int door4StatusDelay, bool door1Lock, bool door2Lock, bool door3Lock, bool door4Lock)
        {
            throw new NotSupportedException();
        }

        public override string getDoorName()
        {
            throw new NotSupportedException();
        }

        public override DataTable GetAllUserInfoInbioDoors(bool getFingerPrints, int doorsInBio)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports ErrorOpeningClosingCon rather than HelperNotFound and returns false.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ErrorOpeningClosingCon;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override string getWorkCode(string workCodeId)
        {
            throw new NotSupportedException();
        }

        public override string setWorkCode(string workCodeId, string workCodeName)
        {
            throw new NotSupportedException();
        }

        public override string deleteWorkCode(string workCodeId)
        {
            throw new NotSupportedException();
        }

        public override bool setInbioParameters(string value)
        {
            throw new NotSupportedException();
        }

        public override bool setInbioEvents(string value)
        {
            throw new NotSupportedException();
        }

        public override bool deleteInbioEvents(string value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns true without checking Connected or the link; the ping timer is what tests the
        /// link.
        /// </summary>
        public override bool CheckConnection()
        {
            return true;
        }

        /// <summary>
        /// Reports HelperNotFound and returns an empty string.
        /// </summary>
        public override string ReadTag()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns false.
        /// </summary>
        public override bool WriteTag(string tagNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns null.
        /// </summary>
        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Card numbers arrive only through the track and UART events, so this reports
        /// HelperNotFound and returns an empty string.
        /// </summary>
        public override string ReadCardWithReturn()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns an empty string.
        /// </summary>
        public override string ReadSystemInfo()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns an empty string.
        /// </summary>
        public override string ReadConfig()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Network settings are not written; the error event is raised and true returned.
        /// </summary>
        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns true, as does the delete variant below.
        /// </summary>
        public override bool setInbioMultiCard(string index,string doorId,string group1, string group2, string group3, string group4, string group5)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Reports HelperNotFound and returns false.
        /// </summary>
        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// The out value is set to an empty string before the try, so it is assigned on every path;
        /// the method reports HelperNotFound and returns false.
        /// </summary>
        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            strResult = "";
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.HelperNotFound;
                _lastErrorString = this.GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true without sending anything.
        /// </summary>
        public override bool SendInbioInformation()
        {
            return true;
        }

        /// <summary>
        /// Returns an empty string; no screenshot is taken.
        /// </summary>
        public override String ScreenShot(String path)
        {
            return "";
        }
        /// <summary>
        /// Returns true without sending text.
        /// </summary>
        public override bool SendTextLedPanel(int window, String text, String color, int font)
        {
            return true;
        }
        public override bool SendStaticTextLedPanel(int window, String text, String color, int font,int width, int height)
        {
            return true;
        }
        public override bool SendPictureLedPanel(int window,int width,int height, String picture)
        {
            return true;
        }

        /// <summary>
        /// Returns true with no device call, like every remaining member down to SupremaSetRS485,
        /// except SupremaFindSlave, which returns an empty string.
        /// </summary>
        public override bool SupremaRemoveDoor()
        {
            return true;
        }
        public override bool SupremaAddDoor(
            string doorName, int timeout, int relay, int doorPort, int doorSwitchType, string supremaSecureIO, bool supremaDoorRelayFromSecureIO,
            bool supremaExitButtonFromSecureIO, int supremaSensorRelay, int supremaSensorSwitchType, bool supremaSensorFromSecureIO)
        {
            return true;
        }
        public override bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            return true;
        }
        public override bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            return true;
        }
        public override bool ClearCountPeople()
        {
            return true;
        }

        public override string SupremaFindSlave()
        {
            return string.Empty;
        }

        public override bool SupremaSetRS485(int mode)
        {
            return true;
        }
        #endregion
    }
}
