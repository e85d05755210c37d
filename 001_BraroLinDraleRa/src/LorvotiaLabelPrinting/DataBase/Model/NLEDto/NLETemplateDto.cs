/*
 * Carries the same stored template fields as the Template entity, but has no table or key
 * attributes and no computed type label.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Entities;
using BraroLin.DraleRa.NetworkConnector.CommonModel.Dto;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.NLEDto
{
    public class NLETemplateDto
    {
        public string TemplateId { get; set; }

        public string TemplateName { get; set; }

        public string TemplateBody { get; set; }

        public string DataSource { get; set; }

        public int TemplateType { get; set; }

        public string MappingTable { get; set; }

        public string Preview { get; set; }
    }
}
