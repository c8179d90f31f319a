using System;
using System.Linq;
using BrisaTec.ProfileUnity.Client.License.Service;
using BrisaTec.ProfileUnity.Client.License.Service.Messaging;
using Xunit;

namespace Tests.P015
{
    public class ConnectionStringTests
    {
        [Fact]
        public void FailOverHostsTakeSchemeCredentialsAndPortFromTheLeftAndTheVHostFromTheRight()
        {
            var parsed = NewConnectionStringParser.ParseConnectionString("amqp://lic:p%40ss@mq1:5673,mq2,https://web/prou");

            Assert.Equal(new[] { "amqp://lic:p@ss@mq1:5673", "amqp://lic:p@ss@mq2:5673", "https://lic:p@ss@web:5673" },
                parsed.Select(c => c.GetURLWithUserPass()));
            Assert.All(parsed, c => Assert.Equal("prou", c.VHost));
            // The web service list keeps https entries and adds each amqp host on 443.
            Assert.Equal(new[] { "https://web:5673", "https://mq1:443", "https://mq2:443" },
                NewConnectionStringParser.ConvertParsedEntriesToWebSvcConnectionInfo(parsed).Select(c => c.GetURLNoUserPass()));
        }

        [Fact]
        public void ABareHostGetsTheDefaultSchemeAndPortAndAPasswordIsMaskedInLogs()
        {
            Assert.Equal("amqp://mq:5672", NewConnectionStringParser.ParseConnectionString("mq").Single().GetURLNoUserPass());
            Assert.Empty(NewConnectionStringParser.ParseConnectionString(" "));
            Assert.Throws<FormatException>(() => NewConnectionStringParser.ParseConnectionString("amqp://mq:port"));

            var client = new MessageManagerClient(Tuple.Create("", ""), null, null);
            Assert.Equal("amqp://lic:****@mq1,https://web", client.MaskBasicPasswordInURL("amqp://lic:secret@mq1,https://web"));
        }

        [Fact]
        public void AHostWithAPortButNoSchemeKeepsItsNameAndPort()
        {
            Assert.Equal("amqp://licsrv:5673", NewConnectionStringParser.ParseConnectionString("licsrv:5673").Single().GetURLNoUserPass());
        }
    }
}
