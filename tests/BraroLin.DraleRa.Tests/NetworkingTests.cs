using System.Net;
using System.Text;
using BraroLin.DraleRa.NetworkConnector;
using StandInServer;
using Xunit;

namespace BraroLin.DraleRa.Tests
{
    public class NetworkingTests
    {
        [Fact]
        public void ProtocolErrorKeepsBodyInBothOverloads()
        {
            using (var server = new Server("licence", Server.FreePort()))
            {
                // The "licence" server answers this activation request with an HTTP error whose
                // body holds the rejection text.
                string url = $"http://127.0.0.1:{server.Port}/Activation/Online?EncodedRequest=x";
                var plain = Networking.SendGetRequest(url);
                var encoded = Networking.SendGetRequest(url, "application/json", Encoding.UTF8);
                // Both GET overloads must turn the protocol error into ErrorCode 1 and keep the
                // body both as Body and as the error text.
                foreach (var response in new[] { plain, encoded })
                {
                    Assert.Equal(1, response.GlobalError.ErrorCode);
                    Assert.Contains("Активация отклонена", response.Body);
                    Assert.Equal(response.Body, response.GlobalError.Error);
                }
            }
        }

        [Fact]
        public void UnreachablePortGivesTransportStatus()
        {
            // Nothing listens on a freshly chosen free port, so the error code is the
            // WebExceptionStatus value cast to int, not an HTTP status.
            var response = Networking.SendPostRequest($"http://127.0.0.1:{Server.FreePort()}/GetMessage", "{}");
            Assert.Equal((int)WebExceptionStatus.ConnectFailure, response.GlobalError.ErrorCode);
        }
    }
}
