/*
 * Holds a response body and its error. The default error has code 0, so a response without an
 * error counts as success.
 */
using log4net.Core;
using Newtonsoft.Json;

namespace BraroLin.DraleRa.NetworkConnector
{
    public class NetworkingResponse
    {
        [JsonProperty("body")]
        public string Body { get; set; } = null;


        [JsonProperty("globalError")]
        public NetworkError GlobalError { set; get; } = new NetworkError();


    }
}
