/*
 * Keeps one field mapping for the session and stores it in the database. The mapping's
 * DataMappings are serialized to JSON with Json.NET and saved as a Mapping record under the given
 * name.
 */
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util.Mapping;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;
using Newtonsoft.Json;
using System;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.Container
{
    /// <summary>
    /// Текущее сопоставление полей печати
    /// </summary>
    public class PrintingModel
    {
        public CsvDataMapping Mapping { get; } = new CsvDataMapping();

        /// <summary>
        /// Сохраняет сопоставление в базе под заданным именем.
        /// </summary>
        public void SaveMapping(string name)
        {
            var mapping = new Mapping { Name = name, JsonInfo = JsonConvert.SerializeObject(Mapping.DataMappings) };
            // A failed save becomes an exception that carries the service's error text, so callers
            // must catch it.
            if (!MappingsService.SaveMapping(mapping, out string error))
                throw new InvalidOperationException(error);
        }
    }
}
