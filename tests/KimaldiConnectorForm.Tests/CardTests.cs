/*
 * Checks that a card read on a configured door comes out as the expected number for each door type
 * and reader type. Each case builds a Controller with a one-entry door table, connects, sends one
 * device line, and expects Card to return the number. The second test configures two doors, sends
 * cards on the other two, and expects only the card from a configured door to come through.
 */
using System.Collections;
using DeviceConnections;
using Xunit;

namespace KimaldiConnectorForm.Tests
{
    public class CardTests
    {
        /// <summary>
        /// TTL doors send OnTrack lines, with a '*' in front of the track for TTL1 and '#' for
        /// TTL2. UART doors send AnsInputUART lines with UART number 0 for UART1 and 1 for UART2.
        /// The expected number differs from the raw digits for most readers, so the connector
        /// converts per reader type rather than copying the track.
        /// </summary>
        [Theory]
        [InlineData(DoorTypeKimaldi.TTL1, ReaderTypeKimaldi.RFID_EM, "OnTrack *133156331854", "12345678")]
        [InlineData(DoorTypeKimaldi.TTL1, ReaderTypeKimaldi.RFID_MIFARE, "OnTrack *12345678", "12345678")]
        [InlineData(DoorTypeKimaldi.TTL2, ReaderTypeKimaldi.RFID_MIFARE, "OnTrack #12345678", "12345678")]
        [InlineData(DoorTypeKimaldi.TTL2, ReaderTypeKimaldi.MAGSTRIPE, "OnTrack #1234567890=4912", "1234567890")]
        [InlineData(DoorTypeKimaldi.TTL1, ReaderTypeKimaldi.BARCODE, "OnTrack *5901234123457", "5901234123457")]
        [InlineData(DoorTypeKimaldi.TTL1, ReaderTypeKimaldi.RFID_H10302, "OnTrack *1000136141235", "12345678")]
        [InlineData(DoorTypeKimaldi.TTL2, ReaderTypeKimaldi.RFID_MIFARE_PROMAG, "OnTrack #2870096982", "305419912")]
        [InlineData(DoorTypeKimaldi.UART1, ReaderTypeKimaldi.RFID_EM, "AnsInputUART 0 INS S1A00BC614E", "12345678")]
        [InlineData(DoorTypeKimaldi.UART2, ReaderTypeKimaldi.MAGSTRIPE, "AnsInputUART 1 INS ;1234567890=4912?", "1234567890")]
        [InlineData(DoorTypeKimaldi.UART1, ReaderTypeKimaldi.RFID_MIFARE, "AnsInputUART 0 INS S00BC614EC3E", "12345678")]
        [InlineData(DoorTypeKimaldi.UART1, ReaderTypeKimaldi.RFID_MIFARE_PROMAG, "AnsInputUART 0 INS SAB123456C3E", "305419912")]
        [InlineData(DoorTypeKimaldi.UART1, ReaderTypeKimaldi.BARCODE, "AnsInputUART 0 INS F59012341234578", "5901234123457")]
        public void ACardRaisesCardVerifyWithItsNumberPerReader(DoorTypeKimaldi door, ReaderTypeKimaldi reader, string line, string number)
        {
            // The table maps a door type to the reader on that door; here it holds a single entry.
            using (Controller controller = new Controller(doors: new Hashtable { { door, reader } }))
            {
                controller.Connect();
                Assert.Equal(number, controller.Card(line));
            }
        }

        [Fact]
        public void ACardOnADoorNotConfiguredIsIgnored()
        {
            // TTL2 and UART2 are not in the table. The final assertion expects 333, not 111 or
            // 222, so neither of the two earlier lines may raise a card.
            Hashtable doors = new Hashtable { { DoorTypeKimaldi.TTL1, ReaderTypeKimaldi.BARCODE }, { DoorTypeKimaldi.UART1, ReaderTypeKimaldi.BARCODE } };
            using (Controller controller = new Controller(doors: doors))
            {
                controller.Connect();
                controller.Send("OnTrack #111");
                controller.Send("AnsInputUART 1 INS 222");
                Assert.Equal("333", controller.Card("AnsInputUART 0 INS 333"));
            }
        }
    }
}
