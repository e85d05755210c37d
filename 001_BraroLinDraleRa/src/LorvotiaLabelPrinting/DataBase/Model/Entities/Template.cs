/*
 * Maps one row of the Templates table, keyed by the string TemplateId, holding a template's name,
 * body, data source, mapping table, preview and a numeric kind code that a computed property turns
 * into a display label.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.NetworkConnector.CommonModel.Dto;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Entities
{
    [Table("Templates")]
    public class Template
    {
        [Key]
        public string TemplateId { get; set; }

        public string TemplateName { get; set; }

        public string TemplateBody { get; set; }

        public string DataSource { get; set; }

        public int TemplateType { get; set; }

        public string MappingTable { get; set; }

        public string Preview { get; set; }

        /// <summary>
        /// Not stored as a column: the label is computed from TemplateType on each read, codes 0 to
        /// 3 each have a fixed label and any other code yields "unknown", e.g. 5 gives "unknown".
        /// </summary>
        [NotMapped]
        public virtual string TemplateTypeName
        {
            get
            {
                switch (TemplateType)
                {
                    case 0:
                        return "Статический";
                    case 1:
                        return "Табличный файл";
                    case 2:
                        return "json";
                    case 3:
                        return "База данных";
                    default:
                        return "unknown";
                }
            }
            // Assignments are discarded, so setting the label never changes TemplateType.
            set
            {

            }
        }
    }
}
