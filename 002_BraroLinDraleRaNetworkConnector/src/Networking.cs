using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using log4net;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace BraroLin.DraleRa.NetworkConnector
{
	public static class Networking
	{
		private static readonly ILog _log = Logging.GetLogger(typeof(Networking));

		private static NetworkingResponse SendRequest(string method, string url, Dictionary<string, string> httpHeaders, string requestData)
		{
			// These ServicePointManager settings are process-wide, so each call resets them for
			// every HttpWebRequest in the AppDomain, not just this one.
			ServicePointManager.Expect100Continue = true;

			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            
            var networkingResponse = new NetworkingResponse();
            HttpWebRequest request;
            string httpHeadersString;
            try
            {
	            request = (HttpWebRequest)WebRequest.Create(url);
	            // Timeout covers GetRequestStream and GetResponse; reading the response body is
	            // governed by ReadWriteTimeout, which is left at its default.
	            request.Timeout = Consts.NetworkTimeout;
	            request.ContentType = "application/json";
	            request.Method = method;

	            httpHeadersString = string.Empty;

	            if (httpHeaders != null)
	            {
		            // Only header names go to the log, since header values may carry credentials.
		            httpHeadersString = string.Join(", ", httpHeaders.Select(h => "(" + h.Key + ")"));

		            foreach (var h in httpHeaders)
			            request.Headers.Add(h.Key, h.Value);
	            }

	            _log.Debug($">>>Отправка {method}-запроса (адрес: {HidePasswords(url)}, заголовки: {httpHeadersString}, данные: {HidePasswords(requestData)})");

	            // The request stream is opened only when there is a body, so GET and DELETE, which
	            // pass null, send none.
	            if (!string.IsNullOrEmpty(requestData))
	            {
		            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
			            streamWriter.Write(requestData);
	            }

	            using (var streamReader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
	            {
		            networkingResponse.Body = streamReader.ReadToEnd();
		            // ErrorCode 0 marks success, 1 marks an HTTP error status, and any other value
		            // is a WebExceptionStatus number.
		            networkingResponse.GlobalError = new NetworkError { ErrorCode = 0, Error = "OK" };

		            _log.Debug($"<<<Ответ на {method}-запрос: {networkingResponse.Body}");

		            return networkingResponse;
	            }
            }
            catch (WebException ex) when (ex.Status.Equals(WebExceptionStatus.ProtocolError))
            {
	            _log.Error($"<<<Ошибка WebProtocolError при отправке {method}-запроса", ex);
	            using (var streamReader = new StreamReader(ex.Response.GetResponseStream()))
	            {
		            var result = streamReader.ReadToEnd();
		            networkingResponse.GlobalError = new NetworkError { ErrorCode = 1, Error = result };
		            networkingResponse.Body = result;

		            return networkingResponse;
	            }
            }
            catch (WebException webException)
            {
	            _log.Error($"<<<Ошибка WebException при отправке {method}-запроса", webException);
	            networkingResponse.GlobalError.Error = webException.Message;
	            // Transport failures such as timeouts or name resolution carry no response, so
	            // only the message and the status number are reported.
	            networkingResponse.GlobalError.ErrorCode = (int)webException.Status;

	            return networkingResponse;
            }
            catch (Exception ex)
            {
	            // Only WebException becomes a NetworkingResponse; anything else, including an
	            // InvalidCastException for a non-HTTP URL, is logged and rethrown.
	            _log.Error($"<<<Ошибка при отправке {method}-запроса", ex);
	            throw;
            }
        }

        /// <summary>
        /// Отправка запроса из контента с определением контент-тайпа.
        /// </summary>		
        private static NetworkingResponse SendRequest(string method, string url, string contentType, Encoding encoding, Dictionary<string, string> httpHeaders, string requestData)
        {
	        ServicePointManager.Expect100Continue = true;

	        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

	        var networkingResponse = new NetworkingResponse();
            HttpWebRequest request;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = Consts.NetworkTimeout;

                // A null contentType leaves ContentType unset, so the request carries no
                // Content-Type header.
                if (contentType != null)
                    request.ContentType = contentType;

                request.Method = method;

                string httpHeadersString = string.Empty;

                if (httpHeaders != null)
                {
                    httpHeadersString = string.Join(", ",
                        httpHeaders.Select(h => "(" + h.Key + ")"));

					foreach (var h in httpHeaders)
                        request.Headers.Add(h.Key, h.Value);
                }

                _log.Debug($">>>Отправка {method}-запроса (адрес: {HidePasswords(url)}, заголовки: {httpHeadersString}, данные: {HidePasswords(requestData)})");

                if (!string.IsNullOrEmpty(requestData))
                {
                    using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                        streamWriter.Write(requestData);
                }

                // Only a success body is decoded with the caller's encoding; the error body below
                // uses StreamReader's default detection.
                using (var streamReader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream(), encoding))
                {
                    networkingResponse.Body = streamReader.ReadToEnd();

                    return networkingResponse;
                }
            }
            catch (WebException ex) when (ex.Status.Equals(WebExceptionStatus.ProtocolError))
            {
                _log.Error($"<<<Ошибка WebProtocolError при отправке {method}-запроса", ex);
                using (var streamReader = new StreamReader(ex.Response.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    networkingResponse.GlobalError = new NetworkError { ErrorCode = 1, Error = result };
                    networkingResponse.Body = result;

                    return networkingResponse;
                }
            }
            catch (WebException webException)
            {
                _log.Error($"<<<Ошибка WebException при отправке {method}-запроса", webException);
                networkingResponse.GlobalError.Error = webException.Message;
                networkingResponse.GlobalError.ErrorCode = (Int32)webException.Status;
                
                return networkingResponse;
            }
            catch (Exception ex)
            {
                _log.Error($"<<<Ошибка при отправке {method}-запроса", ex);
                throw;
            }
        }

        /// <summary>
        /// Пароли (поля JSON "...password" и параметр адреса pwd) в журнал не пишутся.
        /// </summary>
        private static string HidePasswords(string text) => text == null ? null :
            Regex.Replace(Regex.Replace(text, "(\"\\w*password\"\\s*:\\s*\")(?:\\\\.|[^\"\\\\])*", "$1***", RegexOptions.IgnoreCase), "([?&]pwd=)[^&]*", "$1***");

        public static NetworkingResponse SendGetRequest(string url, Dictionary<string, string> httpHeaders = null)
        {
            return SendRequest("GET", url, httpHeaders, null);
        }

        internal static NetworkingResponse SendDeleteRequest(string url, Dictionary<string, string> httpHeaders = null)
        {
            return SendRequest("DELETE", url, httpHeaders, null);
        }

        public static NetworkingResponse SendPostRequest(string url, string requestData, Dictionary<string, string> httpHeaders = null)
        {
            return SendRequest("POST", url, httpHeaders, requestData);
        }

        internal static NetworkingResponse SendPutRequest(string url, string requestData, Dictionary<string, string> httpHeaders = null)
        {
            return SendRequest("PUT", url, httpHeaders, requestData);
        }

        internal static NetworkingResponse SendPatchRequest(string url, string requestData, Dictionary<string, string> httpHeaders = null)
        {
            return SendRequest("PATCH", url, httpHeaders, requestData);
        }

        public static NetworkingResponse SendGetRequest(string url, string contentType, Encoding encoding, Dictionary<string, string> httpHeaders = null)
        {
            return SendRequest("GET", url, contentType, encoding, httpHeaders, null);
        }

        internal static NetworkingResponse SendPostRequest(string url, string requestData, Encoding encoding, string contentType, Dictionary<string, string> httpHeaders = null)
        {
            return SendRequest("POST", url, contentType, encoding, httpHeaders, requestData);
        }

		internal static string GetApiUrl(string baseUrl, string relativeUrl)
		{
			return new Uri(new Uri(baseUrl), relativeUrl).ToString();
		}

		public static string ExecuteCurl(string curlCommand, int timeoutInSeconds = 60) {
			// This code will execute a curl command and return the result as a string
			// Check the curl command is not empty
			if (string.IsNullOrEmpty(curlCommand)) {
				// An empty or null command returns an empty string without starting curl.
				return "";
			}
			// Remove any leading or trailing whitespace, and if the curl command starts with "curl", remove it
			curlCommand = curlCommand.Trim();
			if (curlCommand.StartsWith("curl")) {
				curlCommand = curlCommand.Substring("curl".Length).Trim();
			}
			// Hack: remove the --compressed parameter, as it causes curl to hang
			curlCommand = curlCommand.Replace("--compressed", "");
			// Check that curl.exe is installed in the system directory, this will be the case on all versions of Windows 10 and higher
			if (!File.Exists(Path.Combine(Environment.SystemDirectory, "curl.exe"))) {
				// This code is designed to work for Windows 10 and higher
				if (Debugger.IsAttached) {
					Debugger.Break();
				}

				throw new Exception("Windows 10 or higher is required to run this application");
			}
			// Parse the curl command and add each command part as parameters to launch curl.exe
			List<string> parameters = new List<string>();
			// An unterminated quote makes Dequeue throw on an empty queue, which is reported below
			// as an invalid curl command.
			try {
				// Curl commands are whitespace separated arguments
				// Each argument can be a single word, or a quoted argument, which may contain escaped quotes.
				// This code will parse these commands into arguments, process the quotes and add them to the parameters list
				// Split the curl command into tokens
				Queue<char> qTokens = new Queue<char>();
				foreach (char ch in curlCommand.ToCharArray()) {
					qTokens.Enqueue(ch);
				}
				StringBuilder currentParameter = new StringBuilder();
				void insertParameter() {
					// Trimming means spaces at either end of a quoted argument are lost, and an
					// empty quoted argument such as '' is dropped altogether.
					string parameter = currentParameter.ToString().Trim();
					if (!string.IsNullOrEmpty(parameter)) {
						parameters.Add(parameter);
					}
					currentParameter.Clear();
				}

				while(true)
				{
					if (qTokens.Count == 0) {
						insertParameter();
						break;
					}
					char token = qTokens.Dequeue();
					if (char.IsWhiteSpace(token)) {
						insertParameter();
						continue;
					}
					if (token == '\'') {
						// Text glued to an opening quote is split off as its own parameter, so
						// -H'X: 1' becomes "-H" and "X: 1".
						insertParameter();
						// Find the next quote, as this is a single quoted parameter
						for(;;) {
							token = qTokens.Dequeue();
							// Inside single quotes only \' is an escape; any other backslash is
							// kept literally.
							if (token == '\\' &&
								qTokens.Count > 0 &&
								qTokens.Peek() == '\'') {
								// This is an escaped quote, add a quote to the parameter and skip the escape
								currentParameter.Append('\'');
								qTokens.Dequeue();
								continue;
							}
							if (token == '\'') {
								insertParameter();
								break;
							}

							currentParameter.Append(token);
						}
						continue;
					}

					if (token == '"') {
						insertParameter();
						// Find the next double quote, as this is a double quoted parameter
						for(;;) {
							token = qTokens.Dequeue();
							if (token == '\\' &&
								qTokens.Count > 0 &&
								qTokens.Peek() == '"') {
								// This is an escaped double quote, add a double quote to the parameter and skip the escape
								currentParameter.Append('"');
								qTokens.Dequeue();
								continue;
							}
							if (token == '"') {
								insertParameter();
								break;
							}

							currentParameter.Append(token);
						}
						continue;
					}

					currentParameter.Append(token);
				}
			} catch {
				if (Debugger.IsAttached) {
					Debugger.Break();
				}

				// If we encounter an error, it is due to an invalid curl command
				throw new Exception("Invalid curl command");
			}

			// Build a command line to execute curl.exe
			StringBuilder curlExeParameters = new StringBuilder();
			foreach (string parameter in parameters) {
				// An argument that starts with "-" is passed unquoted even if it came from a
				// quoted string, so one containing spaces reaches curl as several arguments.
				if (parameter.StartsWith("-")) {
					// This is a switch, add it to the command line as is
					curlExeParameters.Append(parameter);
					curlExeParameters.Append(" ");
					continue;
				}

				// Add the command line to the parameter and enclose it in quotes
				{
					// Since we are wrapping this in quotes, we need to escape any quotes inside the parameter
					// Note we are not using the Powershell/CommandPrompt syntax for this escaping maybe we should
					string localString = parameter;
					if (localString.Contains("\"")) {
						// Embedded quotes are escaped as \" so the Windows argument parser keeps
						// them inside the quoted argument.
						localString = localString.Replace("\"", "\\\"");
					}
					curlExeParameters.Append("\"" + localString + "\"");
				}
				// Add a space after the parameter
				curlExeParameters.Append(" ");
			}

			// Execute the command
			Process process = new Process();
			process.StartInfo = new ProcessStartInfo {
				FileName = "curl.exe",
				Arguments = curlExeParameters.ToString(),
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				CreateNoWindow = true,
				WorkingDirectory = Environment.SystemDirectory
			};
			using (process) {
				process.Start();
				// Both streams are read while curl runs, so a full pipe cannot stall it; a curl that
				// outlasts the timeout is killed.
				var output = process.StandardOutput.ReadToEndAsync();
				// Standard error is drained only to keep the pipe from filling; its text is
				// discarded and only standard output is returned.
				process.StandardError.ReadToEndAsync();
				// The timeout is converted to milliseconds, so 60 gives 60000; a timeout of 0
				// kills curl at once unless it has already exited.
				if (!process.WaitForExit(timeoutInSeconds * 1000)) {
					process.Kill();
				}
				// After a kill, Result returns whatever output curl wrote before it stopped.
				return output.Result;
			}
		}
	}
}
