/*
 * Holds a template's id, name and numeric type, and turns the type into a display name.
 */
namespace BraroLin.DraleRa.NetworkConnector.CommonModel.Dto
{
    public class TemplateDto
    {
        public string TemplateId { get; set; }
        public string TemplateName { get; set; }
        public int TemplateType { get; set; }
        public string TemplateTypeName {
            get
            {
                // Types 0 to 3 each have a name; any other value matches no case and reaches the
                // fallback return below.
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
                return "Неизвестно";            
            } 
        }
    }
}
