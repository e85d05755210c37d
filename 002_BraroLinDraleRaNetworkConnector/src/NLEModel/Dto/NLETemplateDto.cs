/*
 * Holds a template's id, name, body, data source, mapping table, preview and numeric type, plus a
 * display name derived from the type.
 */
namespace BraroLin.DraleRa.NetworkConnector.NLEModel.Dto
{
    /// <summary>
    /// Список полей для отображения в GridView
    /// </summary>
    public class NLETemplateDto
    {
        public string TemplateId { get; set; }
        public string TemplateName { get; set; }
        public string TemplateBody { get; set; }
        public string DataSource { get; set; }
        public int TemplateType { get; set; }
        public string MappingTable { get; set; }
        public string Preview { get; set; }

        /// <summary>
        /// The setter discards any value, so the name always comes from TemplateType; being
        /// virtual, it can be overridden in a subclass.
        /// </summary>
        public virtual string TemplateTypeName { get
            {
                // Same 0 to 3 mapping as TemplateDto, but the fallback here is the English word
                // unknown.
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
                }
                return "unknown";
            }
            set { } }
    }
}
