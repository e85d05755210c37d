namespace BraroLin.DraleRa.NetworkConnector.CommonModel
{
    /// <summary>
    /// Структура данных шаблона обработки
    /// </summary>
    public class TemplateInfo
    {
        public string TemplateId { get; set; }
        public string TemplateName { get; set; }
    }
}
