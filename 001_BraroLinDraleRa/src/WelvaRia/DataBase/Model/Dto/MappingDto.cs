/*
 * Copies stored Mapping entities into MappingDto objects, one at a time or as a list, keeping the
 * id, name and JSON text unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using BraroLin.DraleRa.WelvaRia.DataBase.Migrations;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Dto
{
    public class MappingDto
    {
        #region Properties

        /// <summary>
        /// Уникальный номер маппинга
        /// </summary>
        public string MappingId { get; set; }

        //Имя маппинга
        public string Name { get; set; }

        /// <summary>
        /// Маппинг в формате Json
        /// </summary>
        public string JsonInfo { get; set; }

        #endregion

        /// <summary>
        /// Copies the three fields one-to-one; there is no null check, so a null mapping throws.
        /// </summary>
        public static MappingDto GetFromModel(Mapping mapping)
        {
            return new MappingDto
            {
                MappingId = mapping.MappingId,
                Name = mapping.Name,
                JsonInfo = mapping.JsonInfo
            };
        }

        /// <summary>
        /// Keeps input order and count: two mappings give two DTOs and an empty list gives an empty
        /// list, but a null list throws.
        /// </summary>
        public static List<MappingDto> GetFromModelList(List<Mapping> mappingList)
        {
            var res = new List<MappingDto>();

                foreach (var module in mappingList)
                {
                    res.Add(GetFromModel(module));
                }


            return res;
        }
    }
}
