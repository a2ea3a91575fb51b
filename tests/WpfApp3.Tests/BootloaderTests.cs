using WpfApp3;
using Xunit;

namespace WpfApp3.Tests
{
    // AN1388 frames: SOH, body (command, payload, CRC-16/XMODEM low byte first) with DLE before 0x01/0x04/0x10, EOT.
    // The CRCs below were computed apart from the program (poly 0x1021, init 0).
    public class BootloaderTests
    {
        /// <summary>
        /// All three expectations change if the escaping set or the CRC byte order changes.
        /// </summary>
        [Fact]
        public void FramesEscapeSohEotDleInPayloadAndCrc()
        {
            // READ_BOOT_INFO: command 01, CRC 0x1021 -> 21 10; 01 and 10 get a DLE
            Assert.Equal(new byte[] { 0x01, 0x10, 0x01, 0x21, 0x10, 0x10, 0x04 },
                picBootloader.buildFrame(picBootloader.READ_BOOT_INFO, new byte[0]));

            // ERASE_FLASH with payload 01 04 10: CRC 0x04AD -> AD 04, the 04 escaped too
            Assert.Equal(new byte[] { 0x01, 0x02, 0x10, 0x01, 0x10, 0x04, 0x10, 0x10, 0xAD, 0x10, 0x04, 0x04 },
                picBootloader.buildFrame(picBootloader.ERASE_FLASH, new byte[] { 0x01, 0x04, 0x10 }));

            // nothing to escape: payload 00 20, CRC 0x4A02 -> 02 4A
            Assert.Equal(new byte[] { 0x01, 0x02, 0x00, 0x20, 0x02, 0x4A, 0x04 },
                picBootloader.buildFrame(picBootloader.ERASE_FLASH, new byte[] { 0x00, 0x20 }));
        }

        [Fact]
        public void HexRecordBecomesItsProgramFlashFrame()
        {
            // record: count 10, address 01 00, type 00, 16 data bytes, checksum 40; CRC of 03 + record = 0xFB31
            byte[] expected =
            {
                0x01, 0x03,
                0x10, 0x10, 0x10, 0x01, 0x00, 0x00,
                0x21, 0x46, 0x10, 0x01, 0x36, 0x10, 0x01, 0x21, 0x47, 0x10, 0x01, 0x36, 0x00, 0x7E, 0xFE, 0x09, 0xD2, 0x19,
                0x10, 0x01, 0x40,
                0x31, 0xFB,
                0x04,
            };
            // hexRecord drops the CR/LF. The whole record, including count, address, type and
            // checksum, is the PROGRAM_FLASH payload.
            byte[] record = picBootloader.hexRecord(":10010000214601360121470136007EFE09D2190140\r\n");
            Assert.Equal(expected, picBootloader.buildFrame(picBootloader.PROGRAM_FLASH, record));
        }
    }
}
