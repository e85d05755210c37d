/*
 * Holds a receipt record read through Newtonsoft.Json; the JsonProperty attributes bind lowercase
 * JSON keys to these properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Dto
{
    public class RecipietDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("result")]
        public string Result { get; set; }
        /// <summary>
        /// The JSON key transactionId fills DocumentId.
        /// </summary>
        [JsonProperty("transactionId")]
        public string DocumentId { get; set; }
        [JsonProperty("docType")]
        public string DocumentType { get; set; }
    }
}
