using System.Text;
using TELRIVIA.Stubs;
using Xunit;

namespace TELRIVIA.MLComponent.Tests
{
    public class ComponentTests
    {
        [Fact]
        public void NewComponent_OpenPortExOutputGetStatusClosePort_OnLan()
        {
            using (var oPrinter = new PrinterStandIn(false))
            {
                oPrinter.ListenTcp(0, -1);
                var oComponent = new MLComponent { Setting = "LAN:127.0.0.1," + oPrinter.CommandPort };

                Assert.Equal(0, oComponent.OpenPort(0));
                Assert.Equal(0, oComponent.ExOutput("\x02\x1BA\x1BZ\x03"));
                string sStatus = string.Empty;
                Assert.Equal(0, oComponent.GetStatus(ref sStatus));
                Assert.Equal(0, oComponent.ClosePort());

                Assert.Equal("00A000000", sStatus);
                Assert.Equal(Encoding.ASCII.GetBytes("\x02\x1BA\x1BZ\x03\x05"), oPrinter.Received);
            }
        }
    }
}
