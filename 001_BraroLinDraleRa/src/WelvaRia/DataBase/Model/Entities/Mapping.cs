using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities
{
    /// <summary>
    /// One named mapping per row. The mapping itself stays a JSON string and is not parsed here.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("Mappings")]
    public class Mapping
    {
        #region Properties
        /// <summary>
        /// Уникальный номер маппинга
        /// </summary>
        [Key]
        public string MappingId { get; set; }

        //Имя маппинга
        public string Name { get; set; }

        /// <summary>
        /// Маппинг в формате Json
        /// </summary>
        public string JsonInfo { get; set; }


        #endregion
    }
}
