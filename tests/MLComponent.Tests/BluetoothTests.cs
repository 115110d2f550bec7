/*
 * Checks MLComponent's Bluetooth calls (device listing, authentication and a port opened by
 * address) against a device table file that each test owns. The constructor creates the file empty
 * and points the variable at it. Tests then overwrite the file or let
 * PrinterStandIn.ServeBluetooth append a device line. Dispose puts the old value back and deletes
 * the file.
 */
using System;
using System.IO;
using System.Text;
using TELRIVIA.Stubs;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    /// <summary>
    /// The Bluetooth jobs through MLComponent on the stand-in stack: the host's device table named by
    /// MLCOMPONENT_BLUETOOTH_DEVICES (README, "Stand-ins"). The variable is process-wide, so these
    /// tests share one collection and each restores it.
    /// </summary>
    [Collection("Bluetooth")]
    public class BluetoothTests : IDisposable
    {
        private const string TableVariable = "MLCOMPONENT_BLUETOOTH_DEVICES";
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the value from before
        /// the test; a null here makes Dispose remove the variable again.
        /// </summary>
        private readonly string m_sOldTable = Environment.GetEnvironmentVariable(TableVariable);
        private readonly string m_sTable = Path.Combine(Path.GetTempPath(), "bt-" + Guid.NewGuid().ToString("N") + ".txt");

        public BluetoothTests()
        {
            File.WriteAllText(m_sTable, string.Empty);
            Environment.SetEnvironmentVariable(TableVariable, m_sTable);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(TableVariable, m_sOldTable);
            File.Delete(m_sTable);
        }

        [Fact]
        public void EnumerateBluetoothDevices_ListsTheTablesDevices()
        {
            File.WriteAllLines(m_sTable, new[] { "00:11:22:33:44:55=Printer A,/dev/null,1234", "66-77-88-99-AA-BB=Printer B,/dev/null" });

            // Addresses come back as written, with colons or dashes, in the order of the table's
            // lines.
            Assert.Equal(new[] { "00:11:22:33:44:55", "66-77-88-99-AA-BB" }, (string[])new MLComponent().EnumerateBluetoothDevices(1000));
        }

        [Theory]
        [InlineData("00-11-22-aa-bb-cc", "1234", 0)]
        [InlineData("00:11:22:AA:BB:CC", null, 0)]
        [InlineData("00:11:22:AA:BB", "1234", 701)]
        [InlineData("00:11:22:AA:BB:CC", "12 34", 702)]
        [InlineData("00:11:22:AA:BB:CC", "4321", 703)]
        [InlineData("66:77:88:99:AA:BB", "1234", 700)]
        public void AuthenticateBluetoothDevice_JudgesAddressPinAndDevice(string sAddress, string sPin, int nExpected)
        {
            // Against this one line: a lowercase, dash-separated form of the address matches; a
            // null PIN is accepted; five groups give 701; a PIN with a space gives 702; the wrong
            // PIN gives 703; and an address not in the table gives 700.
            File.WriteAllLines(m_sTable, new[] { "00:11:22:AA:BB:CC=Printer A,/dev/null,1234" });

            Assert.Equal(nExpected, new MLComponent().AuthenticateBluetoothDevice(sAddress, sPin, 1000));
        }

        [Fact]
        public void OpenPort_Bt_ExOutputAndGetStatusThroughTheDevice_AuthenticateGives3WhileOpen()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                oPrinter.ServeBluetooth(m_sTable, "00:11:22:AA:BB:CC", "Printer A", "1234");
                var oComponent = new MLComponent { Setting = "BT:00:11:22:AA:BB:CC" };

                Assert.Equal(0, oComponent.OpenPort(0));
                Assert.Equal(0, oComponent.ExOutput("\x02\x1BA\x1BZ\x03"));
                string sStatus = string.Empty;
                Assert.Equal(0, oComponent.GetStatus(ref sStatus));
                // Asked about the device whose port is open, authentication is expected to give 3
                // instead of 0.
                Assert.Equal(3, oComponent.AuthenticateBluetoothDevice("00:11:22:AA:BB:CC", "1234", 1000));
                Assert.Equal(0, oComponent.ClosePort());

                Assert.Equal("00A000000", sStatus);
                Assert.Equal(Encoding.ASCII.GetBytes("\x02\x1BA\x1BZ\x03\x05"), oPrinter.Received);
            }
        }

        [Fact]
        public void OpenPort_UnknownAddress_Gives4()
        {
            File.WriteAllLines(m_sTable, new[] { "00:11:22:AA:BB:CC=Printer A,/dev/null,1234" });
            var oComponent = new MLComponent { Setting = "BT:66:77:88:99:AA:BB" };

            // An address missing from the table gives 4, and closing the port that never opened
            // gives 5.
            Assert.Equal(4, oComponent.OpenPort(0));
            Assert.Equal(5, oComponent.ClosePort());
        }
    }
}
