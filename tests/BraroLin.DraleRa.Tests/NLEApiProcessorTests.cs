using System;
using System.Linq;
using BraroLin.DraleRa.NetworkConnector;
using BraroLin.DraleRa.NetworkConnector.NLEModel.Dto;
using StandInServer;
using Xunit;

namespace BraroLin.DraleRa.Tests
{
    public class NLEApiProcessorTests : IDisposable
    {
        private readonly Server _server = new Server("central", Server.FreePort());
        private string Address => "http://127.0.0.1:" + _server.Port;

        public void Dispose() => _server.Dispose();

        [Fact]
        public void UserLoginAndTemplates()
        {
            // Creating a user needs only the address, with no credentials, so the user exists
            // before the credentialed processor below logs in.
            var created = new NLEApiProcessor(Address).CreateUser(new NLEUserDto { UserName = "designer", Password = "pw", ConfirmPassword = "pw", Email = "d@example.org" }, out var error);
            Assert.Equal(0, error.ErrorCode);

            var nle = new NLEApiProcessor("designer", "pw", Address);
            Assert.Equal("d@example.org", nle.GetUserById(created.Id, out error).Email);
            Assert.Equal(0, nle.Login().Error.ErrorCode);
            // TemplateType is a number in the JSON and comes back as a name: type 2 reads as
            // "json" here, and after the update type 3 reads as "База данных".
            Assert.True(nle.AddTemplate("{\"TemplateId\":\"n1\",\"TemplateName\":\"Ящик\",\"TemplateType\":2}", out error), error.Error);
            Assert.Equal("json", nle.GetTemplateById("n1", out error).TemplateTypeName);
            Assert.True(nle.UpdateTemplate("{\"TemplateId\":\"n1\",\"TemplateName\":\"Паллета\",\"TemplateType\":3}", out error), error.Error);
            var template = nle.GetAllTemplates(out error).Single();
            Assert.Equal("Паллета", template.TemplateName);
            Assert.Equal("База данных", template.TemplateTypeName);
            // SendGetRequest returns the raw response body, so the updated name shows in it as
            // plain text.
            Assert.Contains("Паллета", nle.SendGetRequest("/Template/Templates"));
        }

        [Fact]
        public void FailedLoginStopsCheckedCalls()
        {
            // With unknown credentials, each checked call returns null and reports ErrorCode 1
            // instead of reaching the template or user data.
            var nle = new NLEApiProcessor("nobody", "pw", Address);
            Assert.Null(nle.GetAllTemplates(out var error));
            Assert.Equal(1, error.ErrorCode);
            Assert.Null(nle.GetUserById("x", out error));
            Assert.Equal(1, error.ErrorCode);
            Assert.False(nle.Reset());
            // Reset reports false both after a failed login and when Requests has been cleared to
            // null.
            nle.Requests = null;
            Assert.False(nle.Reset());
        }
    }
}
