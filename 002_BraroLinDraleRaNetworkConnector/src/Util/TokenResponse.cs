/*
 * Maps a JSON response's token, createdOn and error members onto properties by their
 * Newtonsoft.Json names.
 */
using Newtonsoft.Json;
using System;

namespace BraroLin.DraleRa.NetworkConnector.Util
{
    /// <summary>
    /// Токены
    /// </summary>
    public class TokenResponse
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("createdOn")]
        public DateTime CreatedOn { get; set; }

        [JsonProperty("error")]
        public NetworkError Error { get; set; }
    }
}
