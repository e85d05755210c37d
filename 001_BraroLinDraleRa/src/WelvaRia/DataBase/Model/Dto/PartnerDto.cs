using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Model.Dto
{
    /// <summary>
    /// Address is structured here, while Partner keeps address fields as plain strings.
    /// </summary>
    public class PartnerDto
    {
        #region Properties
        /// <summary>
        /// Уникальный номер партнера
        /// </summary>
        public string PartnerId { get; set; }

        //Инн
        public string Inn { get; set; }

        //Кпп
        public string Kpp { get; set; }

        //Название
        public string Name { get; set; }

        // Основная информация, которая содержфит в себе: класс DataXmlPartner
        // Класс сложный, поэтому пошли по пути хранения его в Json Приче в исходном виде для совместимости с XML, потом будем рефакторить при разработке ЮНИТИ
        public string MainInfo { get; set; }


        //Были обязательны в предыдущей версии
        public int? PartnerTypeId { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Сложный адрес, может отображаться и в удобочиваримом виде
        /// </summary>
        public OrganizationAddressDto Address { get; set; }

        /// <summary>
        /// Данное поле используем для выгрузки документа УСД
        /// </summary>
        public string LegalAddress { get; set; }
       
        #endregion

        #region Optional Properties
        // Не обязательные параметры - для ЮНИТИ прописал, нужны или нет наверняка можно будет выяснить при создании функционала ЮНИТИ
        public string EdoId { get; set; }

        public string SecondName { get; set; }

        public string SurName { get; set; }

        public int TypeId { get; set; }
        #endregion 

        #region Sugar

        /// <summary>
        /// Преобразование из модели в дто с попыткой десериализации
        /// </summary>
        /// <param name="partner"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static PartnerDto GetFromModel(Partner partner, out string error)
        {
            // "OK" marks success, and any other text means a failure branch ran.
            error = "OK";
            try
            {
                // The structured address is read from the camelCase JSON that UpdatePartner writes
                // to FullAddress. A null partner throws here, and the last catch then returns null.
                var address = string.IsNullOrEmpty(partner.FullAddress) ? null
                    : JsonConvert.DeserializeObject<OrganizationAddressDto>(partner.FullAddress,
                        new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
                return FromModel(partner, address);
            }
            catch (JsonSerializationException e)
            {
                OrganizationAddressDto address = new OrganizationAddressDto();
                address.Street = "";
                address.Town = "";
                address.District = "";
                address.Index = "";
                address.Building = "";
                address.House = "";
                address.Appartment = "";
                address.Settlement = "";


                var result = FromModel(partner, address);

                // Formatting the exception puts its full text, including stack trace, into error.
                error = string.Format("Serialize error {0}", e);
                return result;
            }
            catch
            {
                // A null result always comes with this text.
                error = "Get entity error";
                return null;
            }
        }

        private static PartnerDto FromModel(Partner partner, OrganizationAddressDto address)
        {
            return new PartnerDto
            {
                PartnerId = partner.PartnerId,
                Inn = partner.Inn,
                Kpp = partner.Kpp,
                Name = partner.Name,
                MainInfo = partner.MainInfo,
                PartnerTypeId = partner.PartnerTypeId,
                Phone = partner.Phone,
                Email = partner.Email,
                Address = address,
                EdoId = partner.EdoId,
                SecondName = partner.SecondName,
                SurName = partner.SurName,
                TypeId = partner.TypeId
            };
        }
        #endregion
    }
}
