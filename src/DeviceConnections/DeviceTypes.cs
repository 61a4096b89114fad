/*
 * Declares the enums and small immutable data types shared between the connector and its host.
 * These cover door, reader and card settings, node addresses, and the argument objects carried by
 * connection, card, button and digital input events. Each event argument type sets its values once
 * in the constructor and exposes them through get-only properties.
 */
using System;
using System.Collections;

namespace DeviceConnections
{
    public enum DevicesType
    {
        Kimaldi
    }

    public enum TimeTrackDevicesType
    {
        Nothing
    }

    public enum LastError
    {
        ErrorOpeningClosingCon,
        ErrorClosingCon,
        NoDeviceFound,
        ErrorCommandDevice,
        HelperNotFound,
        SetMachineUserInfoFail
    }

    public enum DoorTypeKimaldi
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value, 0, of an unset DoorTypeKimaldi.
        /// </summary>
        Unknown,
        UART1,
        UART2,
        TTL1,
        TTL2
    }

    public enum ReaderTypeKimaldi
    {
        RFID_EM,
        MAGSTRIPE,
        RFID_MIFARE,
        RFID_MIFARE_PROMAG,
        BARCODE,
        RFID_H10302
    }

    /// <summary>
    /// Where the card number starts in the ten hex digits of a UART reading:
    /// version, customer code, then the data.
    /// </summary>
    public enum KimaldiCardType
    {
        /// <summary>
        /// The value is the start offset: 0 keeps all ten digits, while Data8H's 2 skips the two
        /// leading digits and leaves the eight data digits.
        /// </summary>
        Complete10H = 0,
        Data8H = 2
    }

    /// <summary>
    /// The address of a KSP node: application id and node id.
    /// </summary>
    public class KSPAdress
    {
        /// <summary>
        /// Both parts are bytes, so each must be 0 to 255; the example program builds one from the
        /// text APPID.NODEID.
        /// </summary>
        public KSPAdress(byte appId, byte nodeId)
        {
            AppId = appId;
            NodeId = nodeId;
        }

        public byte AppId { get; }
        public byte NodeId { get; }
    }

    public class DeviceConnErrorEventArgs : EventArgs
    {
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime date, string error)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Date = date;
            Error = error;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public DateTime Date { get; }
        public string Error { get; }
    }

    public class CardVerifyKimaldiEventArgs : EventArgs
    {
        public CardVerifyKimaldiEventArgs(string idDevice, string name, string ip, DoorTypeKimaldi doorType, string cardNumber, string allData, string idConnector)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            DoorType = doorType;
            CardNumber = cardNumber;
            AllData = allData;
            IdConnector = idConnector;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public DoorTypeKimaldi DoorType { get; }
        public string CardNumber { get; }
        public string AllData { get; }
        public string IdConnector { get; }
    }

    public class CardVerifyKimaldiButtonClickEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike the other argument types, the device id comes second here, after the button text.
        /// </summary>
        public CardVerifyKimaldiButtonClickEventArgs(string button, string idDevice)
        {
            Button = button;
            IdDevice = idDevice;
        }

        public string Button { get; }
        public string IdDevice { get; }
    }

    public class KimaldiOnDigitalInputEventArgs : EventArgs
    {
        public KimaldiOnDigitalInputEventArgs(Hashtable digitalInput, string idDevice, string idConnector)
        {
            // The table itself is stored, not a copy, so the raiser and every handler see the same
            // Hashtable; the example program reads keys 1 to 4 from it.
            DigitalInput = digitalInput;
            IdDevice = idDevice;
            IdConnector = idConnector;
        }

        public Hashtable DigitalInput { get; }
        public string IdDevice { get; }
        public string IdConnector { get; }
    }
}
