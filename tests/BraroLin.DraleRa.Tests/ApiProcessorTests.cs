/*
 * Exercises ApiProcessor end to end against a Server started in "print" mode on a free local port.
 * xunit builds a new instance for each test, so each test gets its own server and processor. The
 * constructor registers the operator account, and Dispose shuts the server down. Most calls report
 * failure through an out error, either a string or an object with ErrorCode and Error, rather than
 * by throwing. The asserts check the return value and that error together, passing the error text
 * as the assertion message so a failure shows its reason.
 */
using System;
using System.Linq;
using System.Text;
using BraroLin.DraleRa.NetworkConnector;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;
using StandInServer;
using Xunit;

namespace BraroLin.DraleRa.Tests
{
    public class ApiProcessorTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the server already exists when
        /// the constructor builds _api from _server.Port.
        /// </summary>
        private readonly Server _server = new Server("print", Server.FreePort());
        private readonly ApiProcessor _api;

        public ApiProcessorTests()
        {
            // Built with empty credentials; Login succeeds later without any being passed, which
            // shows Registration leaves the processor holding the registered ones.
            _api = new ApiProcessor("", "", "http://127.0.0.1", _server.Port.ToString());
            // Runs before every test, so each starts registered but not logged in;
            // RawGetCarriesToken depends on that to see the unauthorised reply first.
            Assert.True(_api.Registration("operator", "secret", "master", out string error), error);
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public void TemplateRoundTrip()
        {
            // Error.ErrorCode 0 is success here; ErrorCode 1 is what a refused login gives in
            // FailuresComeBackAsErrors.
            Assert.Equal(0, _api.Login().Error.ErrorCode);
            Assert.True(_api.AddTemplate("{\"templateId\":\"t1\",\"templateName\":\"Этикетка\",\"templateType\":1}", out string error), error);

            // GetAllTemplates returns raw response text, hence Contains, while GetTemplatesInfo on
            // the next line returns parsed objects.
            Assert.Contains("Этикетка", _api.GetAllTemplates(out var listError));
            Assert.Equal(0, listError.ErrorCode);
            Assert.Equal("Этикетка", _api.GetTemplatesInfo(out _).Single().TemplateName);
            Assert.True(_api.UpdateTemplate("{\"templateId\":\"t1\",\"templateName\":\"Коробка\"}", out error), error);
            Assert.Contains("Коробка", _api.GetTemplateById("t1", out error));
            // On success GetTemplateById sets its error text to "OK" rather than leaving it empty.
            Assert.Equal("OK", error);

            Assert.True(_api.RemoveTemplate("t1", out error), error);
            // After removal the lookup yields an empty string, and the not-found reason appears
            // only in the error text.
            Assert.Equal("", _api.GetTemplateById("t1", out error));
            Assert.Contains("Не найдено", error);
        }

        [Fact]
        public void JobsPlaceTasks()
        {
            // The job names template t1, which this test never creates, and the server still
            // accepts it.
            Assert.True(_api.AddJob("{\"jobName\":\"Печать\",\"templateId\":\"t1\"}", out string error), error);
            var job = _api.GetAllJobs(out _).Single();
            // Passing status 4 changes the name the job list reports for the job.
            Assert.True(_api.SetJobStatus(job.JobId, 4, out error), error);
            Assert.Equal("приостановлено", _api.GetAllJobs(out _).Single().JobStatusName);

            // Adding the job also placed exactly one task, and the job carries that task's id in
            // TaskId.
            var task = _api.GetAllTasks(out _).Single();
            Assert.Equal(job.TaskId, task.TaskId);
            Assert.Equal("размещено", task.TaskStatusName);
            // RepeatTask adds a second task rather than resetting the first, so the count becomes
            // 2.
            Assert.True(_api.RepeatTask(task.TaskId, out error), error);
            Assert.Equal(2, _api.GetAllTasks(out _).Count);
            // RemoveTask reports through an object whose Error text is the assertion message,
            // unlike RemoveJob's plain string.
            Assert.True(_api.RemoveTask(task.TaskId, out var removeError), removeError.Error);
            Assert.True(_api.RemoveJob(job.JobId, out error), error);
            Assert.Empty(_api.GetAllJobs(out _));
            // A second removal of the same job id fails instead of succeeding silently.
            Assert.False(_api.RemoveJob(job.JobId, out error));
        }

        [Fact]
        public void PasswordsStayOutOfDebugLog()
        {
            // MemoryAppender keeps every logged event in memory so the rendered messages can be
            // searched afterwards.
            var appender = new MemoryAppender();
            // Attaches the appender to the root logger of the default repository; the Login
            // message found later shows the processor's logging reaches it.
            BasicConfigurator.Configure(appender);
            try
            {
                // A distinctive password, so any log line that contains it is found by plain
                // substring search.
                Assert.True(_api.Registration("operator", "pw-42", "master", out string error), error);
                Assert.Equal(0, _api.Login().Error.ErrorCode);
            }
            finally
            {
                ((Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(appender);
            }
            // Only events raised between Configure and removal are held; the Login check proves
            // logging was on, so the password check cannot pass just because nothing was logged.
            var messages = appender.GetEvents().Select(e => e.RenderedMessage).ToList();
            Assert.Contains(messages, m => m.Contains("Login"));
            Assert.DoesNotContain(messages, m => m.Contains("pw-42"));
        }

        [Fact]
        public void RawGetCarriesToken()
        {
            // Before Login the server's refusal comes back as the method's return text, marked as
            // an error, not as an exception.
            Assert.Equal("Ошибка: Требуется авторизация", _api.SendGetRequest("api/PrintService/GetVersion"));
            Assert.Equal(0, _api.Login().Error.ErrorCode);
            // The same GET succeeds after Login, which shows SendGetRequest attaches what Login
            // obtained.
            Assert.Contains("\"version\"", _api.SendGetRequest("api/PrintService/GetVersion"));
        }

        [Fact]
        public void HostInfoVersionAndLicenceCalls()
        {
            // The service printer list sent here is what GetHostInfo reports back, its names in
            // Printers and its licence flag in ServicePrinters.
            Assert.True(_api.UpdateServicePrinters("[{\"printerName\":\"TSC TE200\",\"isLicensed\":true}]", out var printersError), printersError.Error);
            var host = _api.GetHostInfo(out var error);
            Assert.Equal(0, error.ErrorCode);
            Assert.Equal(new[] { "TSC TE200" }, host.Printers);
            Assert.True(host.ServicePrinters.Single().IsLicensed);
            Assert.False(string.IsNullOrEmpty(host.DeviceId));
            Assert.False(string.IsNullOrEmpty(_api.GetVersion()));

            // The result is Base64 of UTF-8 JSON; decoding it shows the count 3 passed as the
            // first argument.
            string request = _api.GetLicenseRequest(3, true, DateTime.Today, DateTime.Today.AddDays(30), "code", out string requestError);
            Assert.Contains("\"printersCount\":3", Encoding.UTF8.GetString(Convert.FromBase64String(request)));
            // "key" is not a valid licence, so both install calls fail and GetLicense then finds
            // none.
            Assert.False(_api.PutLicense("key", out _));
            Assert.False(_api.SetServiceLicense("key", out _));
            Assert.Null(_api.GetLicense(out var licenseError));
            Assert.Contains("не установлена", licenseError.Error);

            // After Reset, the Login that worked before fails with ErrorCode 1 even though the
            // processor still holds the registered credentials.
            Assert.True(_api.Reset());
            Assert.Equal(1, _api.Login().Error.ErrorCode);
        }

        [Fact]
        public void FailuresComeBackAsErrors()
        {
            // Right user with a wrong password: Login gives ErrorCode 1, and GetAllTemplates
            // returns an empty string with the code in its error.
            var stranger = new ApiProcessor("operator", "wrong", "http://127.0.0.1", _server.Port.ToString());
            Assert.Equal(1, stranger.Login().Error.ErrorCode);
            Assert.Equal(string.Empty, stranger.GetAllTemplates(out var error));
            Assert.Equal(1, error.ErrorCode);
            // _api is registered but not logged in during this test, so its raw GET is refused
            // too.
            Assert.Contains("авторизация", _api.SendGetRequest("/api/Templates/getAllTemplates"));

            // The two-argument constructor gives no host or port, and Registration fails with an
            // internal-error message rather than throwing.
            Assert.False(new ApiProcessor("u", "p").Registration("u", "p", "m", out string inner));
            Assert.StartsWith("Внутренняя ошибка регистрации", inner);
            Assert.False(new ApiProcessor("u", "p").Reset());
            // A fresh FreePort has nothing listening, so the connection fails and Registration
            // reports a non-empty reason.
            var dead = new ApiProcessor("u", "p", "http://127.0.0.1", Server.FreePort().ToString());
            Assert.False(dead.Registration("u", "p", "m", out string refused));
            Assert.False(string.IsNullOrEmpty(refused));
        }
    }
}
