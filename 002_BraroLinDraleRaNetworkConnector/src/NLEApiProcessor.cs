/*
 * Wraps an HTTP print-service API so that callers get results and error values instead of
 * exceptions. The nested NLERequestsProvider turns one base server address into full endpoint
 * URLs, and the Networking helper sends the requests. Most operations first call Login, which
 * fetches a token with User and Password and stores it in Token, then send that token in an
 * "Authorization: Bearer" header. CreateUser and SendGetRequest skip Login: the first sends no
 * headers, and the second sends Token under "clientToken". Error code 0 means OK and 2 marks a
 * caught exception in most methods; RemoveTask uses 1 for exceptions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.NetworkConnector.CommonModel;
using BraroLin.DraleRa.NetworkConnector.NLEModel;
using BraroLin.DraleRa.NetworkConnector.NLEModel.Dto;
using BraroLin.DraleRa.NetworkConnector.Util;
using System;
using System.Collections.Generic;
using System.Net;

namespace BraroLin.DraleRa.NetworkConnector
{
    /// <summary>
    /// Each instance keeps one mutable Token, and every call that logs in rewrites it just before
    /// reading it back for its own header.
    /// </summary>
    public class NLEApiProcessor
    {
        public delegate void TokenUpdated(string token);

        public event TokenUpdated DeviceTokenUpdated;

        public string User { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Set by each successful Login. With the server-only constructor the caller assigns it
        /// directly, and SendGetRequest sends it as it stands through HttpHeaders.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Holds the base address, which is parsed once in the constructor; every request method
        /// builds its URL through this object.
        /// </summary>
        public NLERequestsProvider Requests { get; set; }
        private log4net.ILog _log;
        /// <summary>
        /// Builds a new dictionary on every read, so it always carries the current Token. Only
        /// SendGetRequest uses it, under the header name "clientToken" rather than the Bearer
        /// header the other calls build.
        /// </summary>
        private Dictionary<string, string> HttpHeaders
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "clientToken", Token },
                };
            }
        }

        /// <summary>
        /// Only GetLicenseRequest and PutLicense pass these settings. CreateUser serializes its DTO
        /// with Newtonsoft defaults, so its property names keep their C# casing.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        /// <summary>
        /// Конструктор с логином и паролем пользователя
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <param name="serverAddress"></param>
        public NLEApiProcessor(string user, string password, string serverAddress)
        {
            // The logger is taken per runtime type, so a subclass logs under its own name.
            _log = Logging.GetLogger(GetType());
            User = user;
            Password = password;
            // Throws from UriBuilder if serverAddress cannot be parsed, so a bad address fails
            // construction instead of the first request.
            Requests = new NLERequestsProvider(serverAddress);

            // Serializers settings to support camelCase notation in objects
            _serializerSettings = new JsonSerializerSettings();
            // Camel-case names make the anonymous request bodies match lower-case JSON keys
            // whatever the C# member casing.
            _serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        }

        /// <summary>
        /// Конструктор без пары логин-пароль. Тогда токен нужно будет передать отдельно
        /// </summary>
        /// <param name="serverAddress"></param>
        public NLEApiProcessor(string serverAddress)
        {
            // User and Password stay null here. Any method that calls Login then sends empty
            // credentials, because EscapeQueryValue maps null to an empty string.
            _log = Logging.GetLogger(GetType());
            Requests = new NLERequestsProvider(serverAddress);

            // Serializers settings to support camelCase notation in objects
            _serializerSettings = new JsonSerializerSettings();
            _serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        }

        /// <summary>
        /// Регистрация нового пользователя. Возвращает код ошибки.
        /// </summary>
        /// <param name="nleUserDto"></param>
        public NLEUser CreateUser(NLEUserDto nleUserDto, out NetworkError error)
        {
            // Needs no token: the registration POST goes out with null headers, so it can run
            // before any account exists.
            try
            {
                // Preset to OK so that the success path returns this value unchanged; both failure
                // paths replace it.
                error = new NetworkError
                {
                    ErrorCode = 0,
                    Error = "OK"
                };

                string jsonRegisterData = JsonConvert.SerializeObject(nleUserDto);
                // The serialized DTO is the request body as it stands; transport or HTTP failures
                // come back in GlobalError instead of an exception.
                NetworkingResponse response = Networking.SendPostRequest(Requests.RegisterRequest(), jsonRegisterData, null);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError;
                    return null;
                }

                // A body of JSON null yields a null user while error still says OK. Malformed JSON
                // throws and ends in the catch with code 2.
                return JsonConvert.DeserializeObject<NLEUser>(response.Body);
            }
            catch (Exception ex)
            {
                error = new NetworkError
                {
                    Error = ex.Message,
                    ErrorCode = 2
                };
                _log.Error("Ошибка регистрации пользователя  " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Операция авторизации. Возвращает код ошибки и API-токен (используется в последующих запросах)
        /// </summary>
        public TokenResponse Login()
        {
            // Returned with only Error filled in when the request fails, so callers must check
            // Error before using Token or CreatedOn.
            TokenResponse result = new TokenResponse();

            // Формирование заголовка
            try
            {
                // Credentials travel as escaped query parameters of a GET with no headers.
                NetworkingResponse response = Networking.SendGetRequest(Requests.LoginRequest(User, Password), null);
                if (response.GlobalError.ErrorCode != 0)
                {
                    result.Error = response.GlobalError;
                    return result;
                }
                
                // The whole response body is taken as the token with no JSON parsing. CreatedOn is
                // local time, taken when the reply arrives.
                result = new TokenResponse 
                { 
                    Token = response.Body,
                    Error = new NetworkError
                    {
                        Error = "OK",
                        ErrorCode = 0
                    },
                    CreatedOn = DateTime.Now
                };
                // Every later Bearer header reads this property. A failed login skips this line,
                // so Token keeps whatever value it held before.
                Token = result.Token;
                _log.Info("Получен токен");
                
                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка получения токена ", ex);
                // Token is left untouched here as well, so an exception during login does not
                // clear a token obtained earlier.
                result.Error = new NetworkError() { ErrorCode = 2, Error = ex.Message };
                return result;
            }
        }

        /// <summary>
        /// Запрос информации о пользователе. Возарвщвет код ошибки, информацию о пользователе
        /// </summary>
        public NLEUser GetUserById(String userId, out NetworkError error)
        {
            try
            {
                // A fresh token is fetched on every call. A login failure is passed out as it is,
                // and the user request is not sent.
                TokenResponse tokenResponse = Login();
                if (tokenResponse.Error.ErrorCode != 0)
                {
                    error = tokenResponse.Error;
                    return null;
                }
                Dictionary<string, string> headers = new Dictionary<string, string>();
                // The token is read from the property that Login has just set, not from
                // tokenResponse; both hold the same value after a successful login.
                headers.Add("Authorization", "Bearer " + Token);
                // userId is appended to the path unescaped; for "42" the URL ends in
                // "/odata/Identity/ApplicationUsers/42".
                NetworkingResponse response = Networking.SendGetRequest(Requests.GetUserByIdRequest(userId), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError;
                    return null;
                }
                NLEUser result = JsonConvert.DeserializeObject<NLEUser>(response.Body);
                // Set only after deserialization succeeds, so a body that fails to parse reports
                // code 2 from the catch, not OK.
                error = new NetworkError
                {
                    Error = "OK",
                    ErrorCode = 0
                };
                return result;
            }
            catch (Exception ex)
            {
                error = new NetworkError
                {
                    Error = ex.Message,
                    ErrorCode = 2
                };
                _log.Error("Ошибка получения информации о пользователе ", ex);
                return null;
            }
        }

        /// <summary>
        /// Возвращает список шаблонов. 
        /// </summary>

        public List<NLETemplateDto> GetAllTemplates(out NetworkError error)
        {
            try
            {
                // Same login-then-Bearer sequence as GetUserById; a failed login returns its error
                // and no list.
                TokenResponse tokenResponse = Login();
                if (tokenResponse.Error.ErrorCode != 0)
                {
                    error = tokenResponse.Error;
                    return null;
                }
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                NetworkingResponse response = Networking.SendGetRequest(Requests.GetAllTemplatesRequest(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError;
                    return null;
                }
                error = new NetworkError
                {
                    ErrorCode = 0,
                    Error = "OK"
                };
                // error is already OK here, but if parsing throws, the catch replaces it with code
                // 2 and the method returns null.
                return JsonConvert.DeserializeObject<List<NLETemplateDto>>(response.Body);
            }
            catch (Exception ex)
            {
                error = new NetworkError
                {
                    Error = ex.Message,
                    ErrorCode = 2
                };
                _log.Error("Ошибка получения списка шаблонов ", ex);
                return null;
            }
        }

        /// <summary>
        /// Возвращает шаблон по его id. 
        /// </summary>
        public NLETemplateDto GetTemplateById(string templateId, out NetworkError error)
        {
            try
            {
                TokenResponse tokenResponse = Login();
                if (tokenResponse.Error.ErrorCode != 0)
                {
                    error = tokenResponse.Error;
                    return null;
                }
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // The id goes into the query and is escaped: "a b" becomes "?id=a%20b", and null
                // becomes "?id=" with an empty value.
                NetworkingResponse response = Networking.SendGetRequest(Requests.GetTemplateRequest() + "?id=" + Uri.EscapeDataString(templateId ?? string.Empty), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError;
                    return null;
                }
                error = new NetworkError
                {
                    ErrorCode = 0,
                    Error = "OK"
                };
                // A body of JSON null returns null with error OK, which callers cannot tell apart
                // from a missing template by error alone.
                return JsonConvert.DeserializeObject<NLETemplateDto>(response.Body);
            }
            catch (Exception ex)
            {
                error = new NetworkError
                {
                    Error = ex.Message,
                    ErrorCode = 2
                };
                _log.Error("Ошибка получения шаблона ", ex);
                return null;
            }
        }

        /// <summary>
        /// Возвращает список информации о шаблонах. 
        /// </summary>
        public List<TemplateInfo> GetTemplatesInfo(out NetworkError error)
        {
            try
            {
                TokenResponse tokenResponse = Login();
                if (tokenResponse.Error.ErrorCode != 0)
                {
                    error = tokenResponse.Error;
                    return null;
                }
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // Hits the same "/Template/Templates" address as GetAllTemplates; only the target
                // type of the parsed body differs.
                NetworkingResponse response = Networking.SendGetRequest(Requests.GetTemplatesInfoRequest(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError;
                    return null;
                }
                // The transport's own error object, which has code 0 at this point, is passed out
                // instead of a new OK value.
                error = response.GlobalError;
                return JsonConvert.DeserializeObject<List<TemplateInfo>>(response.Body);
            }
            catch (Exception ex)
            {
                error = new NetworkError
                {
                    Error = ex.Message,
                    ErrorCode = 2
                };
                _log.Error("Ошибка получения токена ", ex);
                return null;
            }
        }


        /// <summary>
        /// Возвращает действующую лицензию. 
        /// </summary>
        public string GetLicense(out string error)
        {
            try
            {
                // Login's result is ignored here and in the methods below. After a failed login
                // the request still goes out, carrying the previous Token or null.
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                NetworkingResponse response = Networking.SendGetRequest(Requests.GetLicense(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return null;
                }
                error = "OK";
                // The license is returned as the raw body text, with no parsing.
                return response.Body;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _log.Error("Ошибка получения лицензии ", ex);
                return null;
            }
        }

        /// <summary>
        /// Возвращает лицензионный запрос.
        /// </summary>
        public string GetLicenseRequest(int printersQuantity, bool isDemo, DateTime startDate, 
            DateTime expireDate, string purchaseCode, out string error)
        {
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // The anonymous type's property names come from the parameter names. Newtonsoft
                // writes the two DateTime values in its default ISO 8601 form.
                var jsonRequest = new { printersQuantity, isDemo, startDate, expireDate, purchaseCode };
                string requestText = JsonConvert.SerializeObject(jsonRequest, _serializerSettings);
                NetworkingResponse response = Networking.SendPostRequest(Requests.GetLicenseRequest(), requestText, headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return null;
                }
                // The reply must be a JSON object with a "licenseRequest" field. A body of JSON
                // null makes result null, so the next line throws and the catch turns that into
                // the error text.
                var result = JsonConvert.DeserializeObject<LicenseRequestString>(response.Body);
                error = "OK";
                return result.licenseRequest;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _log.Error("Ошибка получения лицензии ", ex);
                return null;
            }
        }

        /// <summary>
        /// Добавление лицензии в принт-сервис.
        /// </summary>
        public bool PutLicense(string licenseKey, out string error)
        {
            // Preset so that the success path needs no assignment; every failure path overwrites
            // it.
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // The body becomes {"info": licenseKey}. A null key is sent as "info":null and is
                // not rejected locally.
                string requestText = JsonConvert.SerializeObject(new { info = licenseKey }, _serializerSettings);
                // Uses PUT, unlike the POST of GetLicenseRequest, to the separate PutLicense
                // endpoint.
                NetworkingResponse response = Networking.SendPutRequest(Requests.PutLicenseRequest(), requestText, headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _log.Error("Ошибка активации лицензии ", ex);
                return false;
            }
        }

        /// <summary>
        /// Операция добавления шаблона.
        /// </summary>

        public bool AddTemplate(string templateJson, out NetworkError error)
        {
            // Preset so that the catch can change this same object in place; the response-error
            // path replaces it with GlobalError.
            error = new NetworkError
            {
                Error = "OK",
                ErrorCode = 0
            };
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // templateJson is posted exactly as given, with no serialization or validation on
                // this side.
                NetworkingResponse response = Networking.SendPostRequest(Requests.AddTemplateRequest(), templateJson, headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error.Error = ex.Message;
                error.ErrorCode = 2;
                _log.Error("Ошибка добавления шаблона ", ex);
                return false;
            }
        }

        /// <summary>
        /// Операция обновления шаблона.
        /// </summary>

        public bool UpdateTemplate(string templateJson, out NetworkError error)
        {
            // Same preset-then-mutate error handling as AddTemplate.
            error = new NetworkError
            {
                Error = "OK",
                ErrorCode = 0
            };
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // PATCH to the same "/Template/Template" address that AddTemplate posts to; only
                // the HTTP method marks this as an update.
                NetworkingResponse response = Networking.SendPatchRequest(Requests.AddTemplateRequest(), templateJson, headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error.Error = ex.Message;
                error.ErrorCode = 2;
                _log.Error("Ошибка добавления шаблона ", ex);
                return false;
            }
        }

        /// <summary>
        /// Операция добавления задания.
        /// </summary>

        public bool AddJob(string jobJson, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // The job JSON is sent unchanged as the POST body to the scheduling endpoint.
                NetworkingResponse response = Networking.SendPostRequest(Requests.AddJobRequest(), jobJson, headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _log.Error("Ошибка добавления задания ", ex);
                return false;
            }
        }

        /// <summary>
        /// Операция установки статуса задания.
        /// </summary>

        public bool SetJobStatus(string jobId, int statusId, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // A state change sent as a GET. jobId "j 1" with status 3 gives
                // "...setJobStatus?jobId=j%201&statusId=3".
                NetworkingResponse response = Networking.SendGetRequest(
                    Requests.SetJobStatusRequest(jobId, statusId), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _log.Error("Ошибка установки статуса для задания " + jobId + " ", ex);
                return false;
            }
        }

        /// <summary>
        /// Операция удаления шаблона
        /// </summary>

        public bool RemoveTemplate(string templateId, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // DELETE with the escaped template id in the query; success means only that the
                // transport reported code 0.
                NetworkingResponse response = Networking.SendDeleteRequest(
                    Requests.RemoveTemplateRequest(templateId), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _log.Error("Ошибка удаления шаблона " + templateId + " ", ex);
                return false;
            }
        }

        /// <summary>
        /// Операция удаления задания 
        /// </summary>

        public bool RemoveJob(string jobId, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // Same DELETE pattern as RemoveTemplate, aimed at the jobs endpoint.
                NetworkingResponse response = Networking.SendDeleteRequest(
                    Requests.RemoveJobRequest(jobId), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _log.Error("Ошибка удаления задания " + jobId, ex);
                return false;
            }
        }

        /// <summary>
        /// Операция удаления задачи
        /// </summary>

        public bool RemoveTask(string taskId, out NetworkError error)
        {
            // Unlike its neighbours, this method reports through a NetworkError object, not a
            // plain string.
            error = new NetworkError { ErrorCode = 0, Error = "OK" };
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string> { { "Authorization", "Bearer " + Token } };
                NetworkingResponse response = Networking.SendDeleteRequest(Requests.RemoveTaskRequest(taskId), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    // Copies the code and message into a new object, so the caller does not share
                    // the response's error instance.
                    error = new NetworkError { ErrorCode = response.GlobalError.ErrorCode, Error = response.GlobalError.Error };
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are reported with code 1 here, while most other methods use 2 for the
                // same case.
                error = new NetworkError { ErrorCode = 1, Error = ex.Message };
                _log.Error("Ошибка удаления задачи " + taskId, ex);
                return false;
            }
        }

        /// <summary>
        /// Операция перепылнения задачи
        /// </summary>
        public bool RepeatTask(string taskId, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // Re-running a task is requested with a GET carrying the escaped task id.
                NetworkingResponse response = Networking.SendGetRequest(
                    Requests.RepeatTaskRequest(taskId), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _log.Error("Ошибка повторного выполнения задачи " + taskId, ex);
                return false;
            }
        }

        /// <summary>
        /// Сброс регистрации сервиса
        /// </summary>
        public bool Reset()
        {
            // Reports only success or failure. The server's error text for a non-zero code is
            // neither logged nor returned.
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                NetworkingResponse response = Networking.SendGetRequest(Requests.GetResetRequest(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка сброса регистрации ", ex);
            }
            // Reached only after an exception, which is reported as a failure.
            return false;
        }

        /// <summary>
        /// Возвращает версию сервиса
        /// </summary>
        public string GetVersion()
        {
            try
            {
                // Every failure ends in an empty string, so callers cannot tell a failed request
                // from an empty version.
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                NetworkingResponse response = Networking.SendGetRequest(Requests.GetVersionRequest(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    return "";
                }
                // A body of JSON null leaves apiVersion null, and reading Version then throws into
                // the catch, which also yields "".
                ApiVersion apiVersion = JsonConvert.DeserializeObject<ApiVersion>(response.Body);

                return apiVersion.Version;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка запроса версии ", ex);
            }
            return "";
        }

        /// <summary>
        /// Возвращает данные о пользователе
        /// </summary>
        public NLEUser GetUserInfo(string userId, out NetworkError error)
        {
            try
            {
                // Preset inside the try; each exit path below either keeps it or replaces it.
                error = new NetworkError
                {
                    ErrorCode = 0,
                    Error = "OK"
                };
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                // Same endpoint as GetUserById, but this method does not stop when Login fails.
                NetworkingResponse response = Networking.SendGetRequest(Requests.GetUserByIdRequest(userId), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    // Keeps the server's message but reports code 1 rather than the transport's
                    // own code.
                    error = new NetworkError();
                    error.ErrorCode = 1;
                    error.Error = response.GlobalError.Error;
                    return null;
                }
                return JsonConvert.DeserializeObject<NLEUser>(response.Body);
            }
            catch (Exception ex)
            {
                // Logs only the message text, not the exception, so no stack trace reaches the
                // log.
                _log.Error("Ошибка запроса информации о пользователе " + ex.Message);
                error = new NetworkError()
                {
                    ErrorCode = 2,
                    Error = ex.Message
                };
                return null;
            }
        }

        /// <summary>
        /// Возвращает информацию о службе
        /// </summary>
        public HostInfo GetHostInfo(out string error)
        {
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                NetworkingResponse response = Networking.SendGetRequest(Requests.GetHostInfoRequest(), headers);
                // The transport's error detail is dropped; callers get a fixed text instead.
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = "Ошибка запроса ";
                    return null;
                }
                error = "OK";
                return JsonConvert.DeserializeObject<HostInfo>(response.Body);
            }
            catch (Exception ex)
            {
                // Exceptions give a different fixed text from the response-error path, which tells
                // the two failure kinds apart.
                error = "Внутренняя ошибка запроса информации о службе";
                _log.Error("Внутренняя шибка запроса информации о службе", ex);
            }
            return null;
        }


        /// <summary>
        /// Отправляет запрос к принт-сервису и возвращает результат
        /// </summary>
        public string SendGetRequest(string subRequest)
        {
            try
            {
                _log.Debug(">>>Отправка GET-запроса " + subRequest);
                // Sends no Login and no Bearer header; the request carries only the "clientToken"
                // header built from the current Token.
                NetworkingResponse response = Networking.SendGetRequest(Requests.GetRequest(subRequest), HttpHeaders);
                _log.Debug("<<<Ответ получен");
                // A transport error comes back with the same "Ошибка: " prefix as an exception.
                if (response.GlobalError.ErrorCode != 0)
                    return "Ошибка: " + response.GlobalError.Error;
                // The body comes back as plain text, so callers tell errors apart only by the
                // "Ошибка: " prefix.
                return response.Body;
            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка при выполнении запроса", ex);
                return "Ошибка: " + ex.Message;
            }
        }



        /// <summary>
        /// Клас формирует полные URLы на запросы к NLE
        /// </summary>
        public class NLERequestsProvider
        {
            Uri _nleServer;
            public NLERequestsProvider(string serverAddress)
            {
                // UriBuilder adds the http scheme when serverAddress has none, so a bare host name
                // is accepted.
                UriBuilder builder = new UriBuilder(serverAddress);
                _nleServer = builder.Uri;
            }

            internal string GetRequest(string subRequest)
            {
                Uri uri = new Uri(_nleServer, subRequest);
                return uri.ToString();
            }

            internal string RegisterRequest()
            {
                Uri uri = new Uri(_nleServer, "/odata/Identity/ApplicationUsers/Create");
                return uri.ToString();
            }

            internal string GetLicenseRequest()
            {
                Uri uri = new Uri(_nleServer, "/api/PrintService/GetLicenseRequest");
                return uri.ToString();
            }
            
            internal string GetLicense()
            {
                Uri uri = new Uri(_nleServer, "/api/PrintService/GetLicense");
                return uri.ToString();
            }

            internal string PutLicenseRequest()
            {
                Uri uri = new Uri(_nleServer, "/api/PrintService/PutLicense");
                return uri.ToString();
            }

            /// <summary>
            /// Операция добавления шаблона
            /// </summary>
            /// <returns></returns>
            internal string AddTemplateRequest()
            {
                // GetTemplateRequest returns the same address; callers tell add from fetch by HTTP
                // method and query.
                Uri uri = new Uri(_nleServer, "/Template/Template");
                return uri.ToString();
            }

            /// <summary>
            /// Операция добавления задания
            /// </summary>
            /// <returns></returns>
            internal string AddJobRequest()
            {
                Uri uri = new Uri(_nleServer, "/api/Jobs/ScheduleJob");
                return uri.ToString();
            }


            /// <summary>
            /// Операция установки статуса для задания
            /// </summary>
            /// <returns></returns>
            internal string SetJobStatusRequest(string jobId, int jobStatus)
            {
                // Both ids pass through EscapeQueryValue, so "&" or "=" inside jobId cannot add
                // query parameters; the int status needs no escaping.
                Uri uri = new Uri(_nleServer, "/api/Jobs/setJobStatus?jobId=" + EscapeQueryValue(jobId) + "&statusId=" + jobStatus.ToString());
                return uri.ToString();
            }

            /// <summary>
            /// Операция обновления шаблона
            /// </summary>
            /// <returns></returns>
            internal string UpdateTemplateRequest()
            {
                Uri uri = new Uri(_nleServer, "/api/Templates/updateTemplate");
                return uri.ToString();
            }

            /// <summary>
            /// Добрться до операции удаления шаблона
            /// </summary>
            /// <param name="templateId"></param>
            /// <returns></returns>
            internal string RemoveTemplateRequest(string templateId)
            {
                Uri uri = new Uri(_nleServer, "/api/Templates/removeTemplate?templateId=" + EscapeQueryValue(templateId));
                return uri.ToString();
            }

            /// <summary>
            /// Добраться до операции удаления задания
            /// </summary>
            /// <param name="jobId"></param>
            /// <returns></returns>
            internal string RemoveJobRequest(string jobId)
            {
                Uri uri = new Uri(_nleServer, "/api/Jobs/removeJob?jobId=" + EscapeQueryValue(jobId));
                return uri.ToString();
            }

            /// <summary>
            /// Добраться до операции удаления задачи
            /// </summary>
            internal string RemoveTaskRequest(string taskId)
            {
                Uri uri = new Uri(_nleServer, "/api/Print/removeTask?taskId=" + EscapeQueryValue(taskId));
                return uri.ToString();
            }

            /// <summary>
            /// Добраться до операции перепечати задачи
            /// </summary>
            internal string RepeatTaskRequest(string taskId)
            {
                Uri uri = new Uri(_nleServer, "/api/Print/repeatTask?taskId=" + EscapeQueryValue(taskId));
                return uri.ToString();
            }

            /// <summary>
            /// Операция выбора списка шаблонов
            /// </summary>
            /// <returns></returns>
            internal string GetAllTemplatesRequest()
            {
                // Returns the same URL as GetTemplatesInfoRequest.
                Uri uri = new Uri(_nleServer, "/Template/Templates");
                return uri.ToString();
            }

            /// <summary>
            /// Запрос на получение шаблона по его id (см. параметры запроса)
            /// </summary>
            internal string GetTemplateRequest()
            {
                // Carries no query itself; GetTemplateById appends "?id=" with the escaped id.
                Uri uri = new Uri(_nleServer, "/Template/Template");
                return uri.ToString();
            }

            /// <summary>
            /// Операция получения списка информации о шаблонах
            /// </summary>
            /// <returns></returns>
            internal string GetTemplatesInfoRequest()
            {
                Uri uri = new Uri(_nleServer, "/Template/Templates");
                return uri.ToString();
            }

            /// <summary>
            /// Возвращает запрос информации о пользователе
            /// </summary>
            internal string GetUserByIdRequest(string userId)
            {
                // userId is not escaped, so a "/" or "?" in it changes the path or starts a query.
                Uri uri = new Uri(_nleServer, "/odata/Identity/ApplicationUsers/" + userId);
                return uri.ToString();
            }

            /// <summary>
            /// Операция получения токена
            /// </summary>
            internal string LoginRequest(string user, string password)
            {
                // Escaping keeps each credential as one query value; the password "p&q" is sent as
                // "p%26q".
                Uri uri = new Uri(_nleServer, "/Account/Token?userName=" + EscapeQueryValue(user) + "&password=" + EscapeQueryValue(password));
                return uri.ToString();
            }

            private static string EscapeQueryValue(string value)
            {
                // Null becomes "", so a missing value yields an empty query parameter rather than
                // an exception from EscapeDataString.
                return Uri.EscapeDataString(value ?? string.Empty);
            }

            /// <summary>
            /// Возвращает информацию о службе
            /// </summary>
            internal string GetHostInfoRequest()
            {
                Uri uri = new Uri(_nleServer, "/api/PrintService/GetHostInfo");
                return uri.ToString();
            }


            /// <summary>
            /// Операция сброса регистрации - пользователь должен быть администратором
            /// </summary>
            internal string GetResetRequest()
            {
                Uri uri = new Uri(_nleServer, "/api/PrintService/ResetService");
                return uri.ToString();
            }

            /// <summary>
            /// Операция запроса версии сервиса
            /// </summary>
            internal string GetVersionRequest()
            {
                Uri uri = new Uri(_nleServer, "/api/PrintService/GetVersion");
                return uri.ToString();
            }

            /// <summary>
            /// Запрос на получение лога о печати этикетки
            /// </summary>
            internal string GetLogRequest(string orderId, string gtin)
            {
                Uri uri = new Uri(_nleServer, "/api/PrintService/GetLog");
                return uri.ToString();
            }

            
        }
        /// <summary>
        /// Newtonsoft matches JSON keys to property names without regard to case by default, so
        /// "licenseRequest" or "LicenseRequest" in the reply both fill this property.
        /// </summary>
        class LicenseRequestString
        {
            public string licenseRequest { get; set; }
        }
    }

    class NLEApiVersion
    {
        public string Version { get; set; }
    }
}
