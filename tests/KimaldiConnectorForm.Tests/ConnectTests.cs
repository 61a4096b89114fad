using System.Collections;
using DeviceConnections;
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
                Assert.False(controller.Connector.ConnectEthernet());
                Assert.Contains("Error Code Open Port", controller.NextEvent());
            }
        }
    }
}
