/*
 * Wraps the print service's HTTP API. Each public method builds an endpoint URL through the nested
 * RequestsProvider, sends it with Networking, and turns the NetworkingResponse into a return value
 * plus an out error. Login fetches a token with the stored User and Password and saves it in
 * Token. Every method except Registration, Login and SendGetRequest calls Login first, so Token is
 * shared state that is rewritten on each request. A nonzero GlobalError.ErrorCode means failure.
 * Exceptions are caught, logged and turned into fixed codes or messages, so nothing is thrown to
 * callers.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.NetworkConnector.CommonModel;
using BraroLin.DraleRa.NetworkConnector.CommonModel.Dto;
using BraroLin.DraleRa.NetworkConnector.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.NetworkConnector
{
    /// <summary>
    /// Holds the credentials, the current token and the URL builder. Callers get a bool, string or
    /// object result and read the details from the out error parameter.
    /// </summary>
    public class ApiProcessor
    {
        private ILog _log;
        /// <summary>
        /// Used for the request bodies serialized in this class. The camel-case resolver sends a
        /// property Key as key and UserName as userName. Responses are read with Json.NET's default
        /// settings instead.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;
        public string User { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Set by the first constructor or by a successful Login. Every authorized call sends it as
        /// a Bearer value.
        /// </summary>
        public string Token { get; set; }
        public string ServerAddress { get; set; }
        /// <summary>
        /// Stays null after the two-argument constructor, so it must be assigned before any request
        /// method runs. Otherwise each method fails inside its try block and reports the exception.
        /// </summary>
        public RequestsProvider Requests { get; set; }
        /// <summary>
        /// Builds a new header set on every read, holding the current Token under clientToken. Only
        /// SendGetRequest uses it; the other methods build an Authorization header instead.
        /// </summary>
        private Dictionary<string, string> HttpHeaders => new Dictionary<string, string>()
        {
            {"clientToken", Token}
        };

        public delegate void TokenUpdated(string token);
        public event TokenUpdated DeviceTokenUpdated;

        /// <summary>
        /// Stores an existing token, so SendGetRequest can work before any Login, and builds the
        /// base URL from the address and port.
        /// </summary>
        public ApiProcessor(string user, string password, string serverAddress, string serverPort, string token)
        {
            _log = Logging.GetLogger(GetType());
            Token = token;
            User = user;
            Password = password;
            ServerAddress = serverAddress;
            Requests = new RequestsProvider(serverAddress, serverPort);
            _serializerSettings = new JsonSerializerSettings();
            _serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        }

        /// <summary>
        /// Same as the five-argument form, but Token and ServerAddress stay null until set. Token
        /// is filled by the first Login.
        /// </summary>
        public ApiProcessor(string user, string password, string serverAddress, string serverPort)
        {
            _log = Logging.GetLogger(GetType());
            User = user;
            Password = password;
            Requests = new RequestsProvider(serverAddress, serverPort);
            _serializerSettings = new JsonSerializerSettings();
            _serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        }

        /// <summary>
        /// Creates no RequestsProvider, so Requests has to be set through its property afterwards.
        /// </summary>
        public ApiProcessor(string user, string password)
        {
            _log = Logging.GetLogger(GetType());
            User = user;
            Password = password;
            _serializerSettings = new JsonSerializerSettings();
            _serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        }

        /// <summary>
        /// Posts the key as a JSON object with a single key property. error starts as code 0 with
        /// OK. On a server error, error becomes the response's own GlobalError object. An exception
        /// gives code 2 with the exception message.
        /// </summary>
        public bool SetServiceLicense(string key, out NetworkError error)
        {
            error = new NetworkError()
            {
                ErrorCode = 0,
                Error = "OK"
            };
            try
            {
                // Login refreshes Token, but its result is not inspected. The header below uses
                // whatever Token holds after the call: the new token, or the previous one if login
                // did not succeed.
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                NLLicenseRequest licenseRequest = new NLLicenseRequest()
                {
                    Key = key
                };
                string json = JsonConvert.SerializeObject(licenseRequest, _serializerSettings);
                NetworkingResponse response = Networking.SendPostRequest(Requests.SetLicenseRequest(), json, headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error.ErrorCode = 2;
                error.Error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Posts the user, password and master host with no headers and no prior login. User and
        /// Password are replaced only on success, so a later Login uses the new credentials, and a
        /// failure keeps the old ones. error gets the server's message in both outcomes, or the
        /// exception message after a fixed prefix.
        /// </summary>
        public bool Registration(string user, string password, string masterHost, out string error)
        {
            try
            {
                // With the camel-case settings the body keys are userName, password and
                // masterHost.
                string tokenRequest = JsonConvert.SerializeObject(new { UserName = user, Password = password, MasterHost = masterHost }, _serializerSettings);
                var response = Networking.SendPostRequest(Requests.RegisterRequest(), tokenRequest, null);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return false;
                }
                User = user;
                Password = password;
                error = response.GlobalError.Error;
                return true;
            }
            catch (Exception ex)
            {
                error = "Внутренняя ошибка регистрации: " + ex.Message;
                _log.Error("Ошибка получения токена ", ex);

            }
            return false;
        }

        /// <summary>
        /// Sends the credentials as query parameters of a GET. On a server error it returns a
        /// TokenResponse carrying that error and leaves Token unchanged. On success it deserializes
        /// the body, overwrites its Error with code 0 and OK, and stores the token. Any exception
        /// is logged and the method returns null, so callers that use the result must check for
        /// null.
        /// </summary>
        public TokenResponse Login()
        {
            TokenResponse tokenResponse = new TokenResponse();
            try
            {
                var response = Networking.SendGetRequest(Requests.LoginRequest(User, Password), null);
                if (response.GlobalError.ErrorCode != 0)
                {
                    tokenResponse.Error = response.GlobalError;
                    return tokenResponse;
                }
                // Replaces the object created above. It is deserialized with default settings, not
                // the camel-case ones.
                tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(response.Body);
                tokenResponse.Error = new NetworkError()
                {
                    Error = "OK",
                    ErrorCode = 0
                };
                // Every later authorized call in this instance reads this value.
                Token = tokenResponse.Token;
                return tokenResponse;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка получения токена ", ex);
            }
            return null;
        }

        /// <summary>
        /// Returns the raw JSON body without parsing it. On a server error it returns an empty
        /// string and error is the response's GlobalError. On an exception it returns an empty
        /// string with code 3 and the exception message.
        /// </summary>
        public string GetAllTemplates(out NetworkError error)
        {
            error = new NetworkError()
            {
                Error = "OK",
                ErrorCode = 0
            };

            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendGetRequest(Requests.GetAllTemplatesRequest(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError;
                    return string.Empty;
                }
                return response.Body;

            }
            catch (Exception ex)
            {
                error.Error = ex.Message;
                error.ErrorCode = 3;
                _log.Error("Ошибка получения шаблонов службы ", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Deserializes the body into a list of TemplateInfo and returns null on any failure. On
        /// success, error holds whatever message the response's GlobalError carries.
        /// </summary>
        public List<TemplateInfo> GetTemplatesInfo(out string error)
        {
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendGetRequest(Requests.GetTemplatesInfoRequest(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return null;
                }
                error = response.GlobalError.Error;
                return JsonConvert.DeserializeObject<List<TemplateInfo>>(response.Body);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _log.Error("Ошибка получения токена ", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the raw body, or an empty string on failure. On success error is set to OK
        /// directly rather than taken from the response.
        /// </summary>
        public string GetTemplateById(string templateId, out string error)
        {
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendGetRequest(Requests.GetTemplateByIdRequest(templateId), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return "";
                }
                error = "OK";
                return response.Body;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _log.Error("Ошибка получения токена ", ex);
                return "";
            }
        }

        /// <summary>
        /// Follows the same code scheme as GetAllTemplates, with 3 for exceptions, but returns null
        /// instead of an empty string on failure.
        /// </summary>
        public string GetLicense(out NetworkError error)
        {
            error = new NetworkError()
            {
                ErrorCode = 0,
                Error = "OK"
            };
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendGetRequest(Requests.GetLicense(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError;
                    return null;
                }
                return response.Body;
            }
            catch (Exception ex)
            {
                error.Error = ex.Message;
                error.ErrorCode = 3;
                _log.Error("Ошибка получения лицензии ", ex);
                return null;
            }

        }

        /// <summary>
        /// Posts the license parameters and returns only the licenseRequest field of the reply.
        /// printersQuantity goes out as printersCount, and the dates use Json.NET's default date
        /// formatting. Returns null on any failure, with the message in error.
        /// </summary>
        public string GetLicenseRequest(int printersQuantity, bool isDemo, DateTime startDate, DateTime expireDate, string purchaseCode, out string error)
        {
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);

                var requestBody = new
                {
                    printersCount = printersQuantity,
                    isDemo = isDemo,
                    startDate = startDate,
                    expireDate = expireDate,
                    purchaseCode = purchaseCode
                };

                string json = JsonConvert.SerializeObject(requestBody, _serializerSettings);
                var response = Networking.SendPostRequest(Requests.GetLicenseRequest(), json, headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = response.GlobalError.Error;
                    return null;
                }
                // If the body has no licenseRequest key, the property stays null, so null is
                // returned while error says OK.
                string licenseRequest = JsonConvert.DeserializeObject<LicenseRequestString>(response.Body).licenseRequest;
                error = "OK";
                return licenseRequest;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                _log.Error("Ошибка получения лицензии ", ex);
                return null;
            }
        }

        /// <summary>
        /// Sends a body with a single licenseKey property using PUT. Returns true only when the
        /// response code is 0.
        /// </summary>
        public bool PutLicense(string licenseKey, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var requestBody = new { licenseKey = licenseKey };
                string json = JsonConvert.SerializeObject(requestBody, _serializerSettings);
                var response = Networking.SendPutRequest(Requests.PutLicenseRequest(), json, headers);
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
        /// templateJson is posted exactly as given and does not pass through the camel-case
        /// settings. The caller is responsible for its shape.
        /// </summary>
        public bool AddTemplate(string templateJson, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendPostRequest(Requests.AddTemplateRequest(), templateJson, headers);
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
                _log.Error("Ошибка добавления шаблона ", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the caller's printers JSON unchanged with PATCH. On a server error, error becomes
        /// the response's GlobalError object. An exception gives code 3.
        /// </summary>
        public bool UpdateServicePrinters(string printersJson, out NetworkError error)
        {
            error = new NetworkError()
            {
                Error = "OK",
                ErrorCode = 0
            };
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendPatchRequest(Requests.UpdatePrintersRequest(), printersJson, headers);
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
                error.ErrorCode = 3;
                _log.Error("Ошибка обновления списка принтеров ", ex);
                return false;
            }
        }

        /// <summary>
        /// Posts the job JSON unchanged to the job scheduling path. Failures come back as a message
        /// only, with no code.
        /// </summary>
        public bool AddJob(string jobJson, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendPostRequest(Requests.AddJobRequest(), jobJson, headers);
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
                _log.Error("Ошибка добавления шаблона ", ex);
                return false;
            }
        }

        /// <summary>
        /// Same pattern as AddTemplate, but sent with PUT to the update path.
        /// </summary>
        public bool UpdateTemplate(string templateJson, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendPutRequest(Requests.UpdateTemplateRequest(), templateJson, headers);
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
                _log.Error("Ошибка обновления шаблона ", ex);
                return false;
            }
        }
        /// <summary>
        /// Uses a GET with both values in the query string. For example, jobId "a b" with status 2
        /// produces setJobStatus?jobId=a%20b&amp;statusId=2.
        /// </summary>
        public bool SetJobStatus(string jobId, int statusId, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendGetRequest(Requests.SetJobStatusRequest(jobId, statusId), headers);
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
                _log.Error("Ошибка обновления шаблона ", ex);
                return false;
            }
        }

        /// <summary>
        /// Sends a DELETE with the escaped template id as a query parameter. Returns true only for
        /// response code 0.
        /// </summary>
        public bool RemoveTemplate(string templateId, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendDeleteRequest(Requests.RemoveTemplateRequest(templateId), headers);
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
        /// Sends a DELETE with the escaped job id. On failure the message goes into error.
        /// </summary>
        public bool RemoveJob(string jobId, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendDeleteRequest(Requests.RemoveJobRequest(jobId), headers);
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
                _log.Error("Ошибка удаления ", ex);
                return false;
            }
        }

        /// <summary>
        /// On a server error, copies the code and message into a new NetworkError, so error is not
        /// the response's own object. Exceptions give code 1 here, where other methods use 2 or 3.
        /// </summary>
        public bool RemoveTask(string taskId, out NetworkError error)
        {
            error = new NetworkError()
            {
                ErrorCode = 0,
                Error = "OK"
            };
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendDeleteRequest(Requests.RemoveTaskRequest(taskId), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error = new NetworkError()
                    {
                        ErrorCode = response.GlobalError.ErrorCode,
                        Error = response.GlobalError.Error
                    };
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = new NetworkError()
                {
                    ErrorCode = 1,
                    Error = ex.Message
                };
                _log.Error("Ошибка удаления ", ex);
                return false;
            }
        }

        /// <summary>
        /// Uses a GET with the escaped task id. Returns true only for response code 0.
        /// </summary>
        public bool RepeatTask(string taskId, out string error)
        {
            error = "OK";
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendGetRequest(Requests.RepeatTaskRequest(taskId), headers);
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
                _log.Error("Ошибка повторного выполнения задачи", ex);
                return false;
            }
        }

        /// <summary>
        /// Reports success or failure only. The server's message and any exception text reach the
        /// log at most, never the caller.
        /// </summary>
        public bool Reset()
        {
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendGetRequest(Requests.GetResetRequest(), headers);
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
            return false;
        }

        /// <summary>
        /// Returns the Version field of the reply, or an empty string on a server error or an
        /// exception.
        /// </summary>
        public string GetVersion()
        {
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendGetRequest(Requests.GetVersionRequest(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    return "";
                }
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
        /// Copies the server's code and message into the preset error object instead of replacing
        /// it. An exception adds a fixed prefix to its message and uses code 3. Returns null on any
        /// failure.
        /// </summary>
        public HostInfo GetHostInfo(out NetworkError error)
        {
            error = new NetworkError()
            {
                ErrorCode = 0,
                Error = "OK"
            };
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendGetRequest(Requests.GetHostInfoRequest(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error.Error = response.GlobalError.Error;
                    error.ErrorCode = response.GlobalError.ErrorCode;
                    return null;
                }
                return JsonConvert.DeserializeObject<HostInfo>(response.Body);
            }
            catch (Exception ex)
            {
                error.Error = "Внутренняя ошибка запроса информации о службе " + ex.Message;
                error.ErrorCode = 3;
                _log.Error("Внутренняя шибка запроса информации о службе", ex);
            }
            return null;
        }

        /// <summary>
        /// Same error handling as GetHostInfo. On success the body is deserialized into an
        /// ObservableCollection of TaskDto.
        /// </summary>
        public ObservableCollection<TaskDto> GetAllTasks(out NetworkError error)
        {
            error = new NetworkError()
            {
                ErrorCode = 0,
                Error = "OK"
            };
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendGetRequest(Requests.GetAllTasksRequest(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error.Error = response.GlobalError.Error;
                    error.ErrorCode = response.GlobalError.ErrorCode;
                    return null;
                }
                return JsonConvert.DeserializeObject<ObservableCollection<TaskDto>>(response.Body);
            }
            catch (Exception ex)
            {
                error.Error = "Внутренняя ошибка запроса задач " + ex.Message;
                error.ErrorCode = 3;
                _log.Error("Внутренняя ошибка запроса задач", ex);
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetAllTasks, deserializing the body into JobDto items.
        /// </summary>
        public ObservableCollection<JobDto> GetAllJobs(out NetworkError error)
        {
            error = new NetworkError()
            {
                ErrorCode = 0,
                Error = "OK"
            };
            try
            {
                Login();
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("Authorization", "Bearer " + Token);
                var response = Networking.SendGetRequest(Requests.GetAllJobsRequest(), headers);
                if (response.GlobalError.ErrorCode != 0)
                {
                    error.Error = response.GlobalError.Error;
                    error.ErrorCode = response.GlobalError.ErrorCode;
                    return null;
                }
                return JsonConvert.DeserializeObject<ObservableCollection<JobDto>>(response.Body);
            }
            catch (Exception ex)
            {
                error.Error = "Внутренняя ошибка запроса заданий " + ex.Message;
                error.ErrorCode = 3;
                _log.Error("Внутренняя ошибка запроса заданий", ex);
            }
            return null;
        }

        /// <summary>
        /// Sends any path without calling Login, authenticated only by the clientToken header built
        /// from Token. The returned string is either the body or a fixed error prefix followed by
        /// the message, so callers must check for that prefix to tell the two apart.
        /// </summary>
        public string SendGetRequest(string subRequest)
        {
            try
            {
                _log.Debug($">>>Отправка GET-запроса {subRequest}");
                var response = Networking.SendGetRequest(Requests.GetRequest(subRequest), HttpHeaders);
                _log.Debug($"<<<Ответ получен");
                if (response.GlobalError.ErrorCode != 0)
                    return "Ошибка: " + response.GlobalError.Error;
                return response.Body;
            }
            catch (Exception ex)
            {
                _log.Error("<<<Ошибка при выполнении запроса", ex);
                return "Ошибка: " + ex.Message;
            }
        }


        public class RequestsProvider
        {
            /// <summary>
            /// Base address, built once by the constructor and reused for every endpoint.
            /// </summary>
            public Uri _nlServiceSever;

            public RequestsProvider(string serverAddress, string serverPort)
            {
                UriBuilder uriBuilder = new UriBuilder(serverAddress);
                // A port string that does not parse as an int, such as an empty one, is ignored.
                // The port already in the address, or the scheme's default, is kept.
                if (int.TryParse(serverPort, out int parsedPort))
                {
                    uriBuilder.Port = parsedPort;
                }
                _nlServiceSever = uriBuilder.Uri;

            }

            /// <summary>
            /// subRequest follows normal Uri resolution. An absolute URI replaces the base
            /// entirely, and a path without a leading slash is resolved against the base's own
            /// path.
            /// </summary>
            internal string GetRequest(string subRequest)
            {
                return new Uri(_nlServiceSever, subRequest).ToString();
            }
            internal string RegisterRequest()
            {
                return new Uri(_nlServiceSever, "/api/PrintService/Register").ToString();
            }

            internal string SetLicenseRequest()
            {
                return new Uri(_nlServiceSever, "/api/PrintService/SetLicense").ToString();
            }
            internal string GetLicenseRequest()
            {
                return new Uri(_nlServiceSever, "/api/PrintService/GetLicenseRequest").ToString();
            }

            internal string GetLicense()
            {
                return new Uri(_nlServiceSever, "/api/PrintService/GetLicenseOld").ToString();
            }

            internal string PutLicenseRequest()
            {
                return new Uri(_nlServiceSever, "/api/PrintService/PutLicense").ToString();
            }

            internal string AddTemplateRequest()
            {
                return new Uri(_nlServiceSever, "/api/Templates/addTemplate").ToString();
            }

            internal string UpdatePrintersRequest()
            {
                return new Uri(_nlServiceSever, "/api/Printers/setPrinters").ToString();
            }

            internal string AddJobRequest()
            {
                return new Uri(_nlServiceSever, "/api/Jobs/ScheduleJob").ToString();
            }

            internal string SetJobStatusRequest(string jobId, int jobStatus)
            {
                // Query values are escaped with EscapeDataString. null is turned into an empty
                // string first, because that method throws on null.
                return new Uri(_nlServiceSever, "/api/Jobs/setJobStatus?jobId=" +
                    Uri.EscapeDataString(jobId ?? string.Empty) + "&statusId=" + jobStatus).ToString();
            }

            internal string UpdateTemplateRequest()
            {
                return new Uri(_nlServiceSever, "/api/Templates/updateTemplate").ToString();
            }

            internal string RemoveTemplateRequest(string templateId)
            {
                return new Uri(_nlServiceSever, "/api/Templates/removeTemplate?templateId=" + Uri.EscapeDataString(templateId ?? string.Empty)).ToString();
            }

            internal string RemoveJobRequest(string jobId)
            {
                return new Uri(_nlServiceSever, "/api/Jobs/removeJob?jobId=" + Uri.EscapeDataString(jobId ?? string.Empty)).ToString();
            }

            internal string RemoveTaskRequest(string taskId)
            {
                return new Uri(_nlServiceSever, "/api/Print/removeTask?taskId=" + Uri.EscapeDataString(taskId ?? string.Empty)).ToString();
            }

            internal string RepeatTaskRequest(string taskId)
            {
                return new Uri(_nlServiceSever, "/api/Print/repeatTask?taskId=" + Uri.EscapeDataString(taskId ?? string.Empty)).ToString();
            }

            internal string GetAllTemplatesRequest()
            {
                return new Uri(_nlServiceSever, "/api/Templates/getAllTemplates").ToString();
            }

            internal string GetTemplatesInfoRequest()
            {
                return new Uri(_nlServiceSever, "/api/Templates/getTemplatesInfo").ToString();
            }

            internal string GetAllTasksRequest()
            {
                return new Uri(_nlServiceSever, "/api/Print/getTasks").ToString();
            }
            internal string GetAllJobsRequest()
            {
                return new Uri(_nlServiceSever, "/api/Jobs/getAllJobs").ToString();
            }
            internal string GetTemplateByIdRequest(string templateId)
            {
                return new Uri(_nlServiceSever, "/api/Templates/getTemplateById?templateId=" + Uri.EscapeDataString(templateId ?? string.Empty)).ToString();
            }


            /// <summary>
            /// The credentials travel in the query string, escaped. For example, user a&amp;b
            /// becomes user=a%26b, so the ampersand cannot split the parameters.
            /// </summary>
            internal string LoginRequest(string user, string password)
            {
                return new Uri(_nlServiceSever, "/api/PrintService/Login?user=" + Uri.EscapeDataString(user ?? string.Empty) +
                    "&pwd=" + Uri.EscapeDataString(password ?? string.Empty)).ToString();
            }

            internal string GetHostInfoRequest()
            {
                return new Uri(_nlServiceSever, "/api/PrintService/GetHostInfo").ToString();
            }
            internal string GetResetRequest()
            {
                return new Uri(_nlServiceSever, "/api/PrintService/ResetService").ToString();
            }
            internal string GetVersionRequest()
            {
                return new Uri(_nlServiceSever, "/api/PrintService/GetVersion").ToString();
            }

            internal string GetLogRequest(string orderId, string gtin)
            {
                return new Uri(_nlServiceSever, "/api/PrintService/GetLog").ToString();
            }
        }
        /// <summary>
        /// Shape of the reply read by GetLicenseRequest. The lower-case property matches the JSON
        /// key, and Json.NET's default matching ignores case anyway.
        /// </summary>
        class LicenseRequestString
        {
            public string licenseRequest { get; set; }
        }
    }

    /// <summary>
    /// Shape of the reply read by GetVersion. It is deserialized with default settings, whose
    /// case-insensitive matching also accepts a version key.
    /// </summary>
    class ApiVersion
    {
        public string Version { get; set; }
    }
    /// <summary>
    /// Body for SetServiceLicense. The camel-case settings send Key as key.
    /// </summary>
    class NLLicenseRequest
    {
        public string Key { get; set; }
    }
}
