/*
 * Carries an error message and a numeric code, serialized as error and errorCode. ApiProcessor
 * treats code 0 as success and any other value as failure.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.NetworkConnector
{
    public class NetworkError
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        public NetworkError()
        {

        }
        public NetworkError(string error, int errorCode)
        {
            Error = error;
            ErrorCode = errorCode;
        }
    }
}
