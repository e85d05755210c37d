/*
 * Exercises the static database services: registers, templates, mappings, API services, partners
 * and places, products and their DTOs. A fresh database is built before each test. Some rows are
 * inserted straight through CsmDatabaseContext to set up states the services do not create, such
 * as a region or a product. SecureHashTests needs no database and checks the SHA-256 helpers.
 */
using System.IO;
using System.Linq;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ApiModel;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Container;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Dto;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Entities;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util.Mapping;
using BraroLin.DraleRa.NetworkConnector.CommonModel.Dto;
using BraroLin.DraleRa.WelvaRia.DataBase;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Dto;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;
using BraroLin.DraleRa.WelvaRia.DataBase.Services;
using Newtonsoft.Json;
using Xunit;

namespace BraroLin.DraleRa.Tests
{
    /// <summary>
    /// The program's stores, each from a fresh database.
    /// </summary>
    public class StoreTests
    {
        /// <summary>
        /// xUnit constructs the class once per test, so every DatabaseFact here starts from a new
        /// database.
        /// </summary>
        public StoreTests()
        {
            Database.Fresh();
        }

        [DatabaseFact]
        public void Registers()
        {
            // Only registers that already exist can be set: an unknown name makes the setter
            // return false. The getter then returns null with an error other than "Success".
            Assert.True(RegistersService.SetRegisterValueByName("ActiveTemplateId", "t-7", out string error), error);
            Assert.Equal("t-7", RegistersService.GetRegisterValueByName("ActiveTemplateId", out error));
            Assert.False(RegistersService.SetRegisterValueByName("NoSuchRegister", "x", out error));
            Assert.Null(RegistersService.GetRegisterValueByName("NoSuchRegister", out error));
            Assert.NotEqual("Success", error);

            // Server info is stored in the NLEInfo register as Base64 of JSON with camelCase keys,
            // which the next line decodes to find "serverAddress".
            Assert.True(RegistersService.SetServerInfo(new NLEServerInfo { User = "u", Password = "p", ServerAddress = "http://127.0.0.1:1" }, out var netError));
            Assert.Contains("\"serverAddress\"", System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(RegistersService.GetRegisterValueByName("NLEInfo", out _))));
            Assert.Equal("http://127.0.0.1:1", RegistersService.GetServerInfo(out netError).ServerAddress);
            // After a reset, reading the server info gives null with ErrorCode 1.
            Assert.True(RegistersService.ResetServerInfo(out netError));
            Assert.Null(RegistersService.GetServerInfo(out netError));
            Assert.Equal(1, netError.ErrorCode);

            // SaveLicense writes the LicenseKey register and SaveRequest writes NewLicenseRequest.
            // GetLicenseRequest still returns null here, with error "Success".
            Assert.True(RegistersService.SaveLicense("key", out error));
            Assert.Equal("key", RegistersService.GetRegisterValueByName("LicenseKey", out _));
            Assert.True(RegistersService.SaveRequest("request", out error));
            Assert.Equal("request", RegistersService.GetRegisterValueByName("NewLicenseRequest", out _));
            Assert.Null(RegistersService.GetLicenseRequest(out error));
            Assert.Equal("Success", error);

            // Without its row the server settings are not stored, and that is reported.
            using (var db = new CsmDatabaseContext())
            {
                db.Registers.Remove(db.Registers.Single(r => r.Name == "NLEInfo"));
                db.SaveChanges();
            }
            // Once the NLEInfo row has been removed, SetServerInfo returns false and reports
            // ErrorCode 1.
            Assert.False(RegistersService.SetServerInfo(new NLEServerInfo { User = "u" }, out netError));
            Assert.Equal(1, netError.ErrorCode);
        }

        [DatabaseFact]
        public void Templates()
        {
            // TemplateType 2 and Preview "img" are set here so that the update below can show
            // which fields it leaves alone.
            var template = new Template { TemplateId = "t1", TemplateName = "Этикетка", TemplateBody = "body", TemplateType = 2, Preview = "img" };
            Assert.True(TemplateService.AddTemplate(template, out string error), error);
            // A second add with an existing TemplateId fails.
            Assert.False(TemplateService.AddTemplate(new Template { TemplateId = "t1" }, out error));

            // The update replaces name, body, mapping table and data source. Its TemplateType of 0
            // and empty Preview do not overwrite the stored values, so the template reads back
            // with type 2 and preview "img".
            Assert.True(TemplateService.UpdateTemplate(new Template { TemplateId = "t1", TemplateName = "Коробка", TemplateBody = "new", MappingTable = "m", DataSource = "json", TemplateType = 0, Preview = "" }, out error), error);
            var stored = TemplateService.GetTemplateById("t1", out error);
            Assert.Equal(new[] { "Коробка", "new", "m", "json", "img" }, new[] { stored.TemplateName, stored.TemplateBody, stored.MappingTable, stored.DataSource, stored.Preview });
            Assert.Equal(2, stored.TemplateType);
            // Updating an id that is not stored returns false.
            Assert.False(TemplateService.UpdateTemplate(new Template { TemplateId = "none" }, out error));

            TemplateService.AddTemplate(new Template { TemplateId = "t2" }, out error);
            TemplateService.AddTemplate(new Template { TemplateId = "t3" }, out error);
            // Three removal paths are covered: by entity, by id (which reports a NetworkError),
            // and by DTO.
            Assert.True(TemplateService.RemoveTemplate(stored, out error));
            Assert.True(TemplateService.RemoveTemplateById("t2", out var netError));
            Assert.True(TemplateService.RemoveTemplate(new TemplateDto { TemplateId = "t3" }, out error));
            // Removing t2 a second time fails with ErrorCode 3.
            Assert.False(TemplateService.RemoveTemplateById("t2", out netError));
            Assert.Equal(3, netError.ErrorCode);
            Assert.Empty(TemplateService.GetTemplates(out netError));
        }

        [DatabaseFact]
        public void MappingsAndPrintingModel()
        {
            // SaveMapping stores the model's data mappings under the given name as a JSON array in
            // JsonInfo, which is read back and deserialized below.
            var model = new PrintingModel();
            model.Mapping.DataMappings.Add(new DataMapping { Index = 0, SourceField = "Код", DestinationField = "Gtin" });
            model.SaveMapping("Основное");

            var saved = MappingsService.GetMappings(out string error).Single();
            Assert.Equal("Gtin", JsonConvert.DeserializeObject<DataMapping[]>(saved.JsonInfo).Single().DestinationField);
            // UpdateMapping finds the mapping by Name and replaces its JsonInfo.
            Assert.True(MappingsService.UpdateMapping(new MappingDto { Name = "Основное", JsonInfo = "[]" }, out error));
            Assert.Equal("[]", MappingDto.GetFromModelList(MappingsService.GetMappings(out error)).Single().JsonInfo);
            Assert.True(MappingsService.RemoveMapping(new MappingDto { Name = "Основное" }, out error));
            // A name that has already been removed cannot be removed again: the call returns
            // false.
            Assert.False(MappingsService.RemoveMapping(new MappingDto { Name = "Основное" }, out error));
        }

        [DatabaseFact]
        public void Services()
        {
            // Services are identified by address and port together, so two addresses on the same
            // port are two rows.
            Assert.True(ApiServicesService.AddService("https://10.1.1.1", "5001", out string error));
            Assert.True(ApiServicesService.AddService("https://10.1.1.2", "5001", out error));
            Assert.Equal(2, ApiServicesService.GetServices(out _).Count);

            // RemoveService returns true whether or not the service exists, and only the text
            // tells them apart: "Успешно" the first time, "Служба не найдена" the second.
            // RemoveServiceByIp returns false instead.
            Assert.True(ApiServicesService.RemoveService(new ServiceInfoDto { Address = "https://10.1.1.1", Port = "5001" }, out error));
            Assert.Equal("Успешно", error);
            Assert.True(ApiServicesService.RemoveService(new ServiceInfoDto { Address = "https://10.1.1.1", Port = "5001" }, out error));
            Assert.Equal("Служба не найдена", error);
            Assert.True(ApiServicesService.RemoveServiceByIp("https://10.1.1.2", "5001", out error));
            Assert.False(ApiServicesService.RemoveServiceByIp("https://10.1.1.2", "5001", out error));
            Assert.Empty(ApiServicesService.GetServices(out _));
        }

        [DatabaseFact]
        public void PartnersPlacesAndRegions()
        {
            using (var db = new CsmDatabaseContext())
            {
                // The region is inserted directly because the partner address below takes its
                // region from GetRegions.
                db.Regions.Add(new Region { Id = 77, Name = "Москва" });
                db.SaveChanges();
            }
            Assert.True(PartnersService.SavePartners(new[] { new Partner { PartnerId = "p1", Inn = "7700000001", Name = "Склад" } }.ToList(), false, out string error));
            Assert.True(PartnersService.SavePlace(new ActivityPlace { FiasId = "f1", Name = "Цех" }, out error));

            var dto = PartnersService.GetPartnersDto(out error).Single();
            Assert.Equal("p1", dto.PartnerId);
            dto.Phone = "+7 000";
            // The address DTO is built from the stored region, so the region survives the round
            // trip through the partner row.
            dto.Address = new OrganizationAddressDto { Index = "101000", OrganizationRegion = PartnersService.GetRegions(out error).Single(), Town = "Москва", Street = "Тверская", House = "1" };
            Assert.True(PartnersService.UpdatePartner(dto, out error), error);

            var partner = PartnersService.GetPartnerByInn("7700000001", out error);
            // The partner entity keeps the address as one comma-joined string, with blank segments
            // for the address parts not set here. GetPartnersDto parses it back into Street and
            // the region, as the lines below show.
            Assert.Equal("101000, Москва,  , Москва, Тверская,  1,  ", partner.Address);
            var reread = PartnersService.GetPartnersDto(out error).Single();
            Assert.Equal("+7 000", reread.Phone);
            Assert.Equal("Тверская", reread.Address.Street);
            Assert.Equal("Москва", reread.Address.OrganizationRegion.Name);

            Assert.Equal("Цех", PartnersService.GetActivityPlaces(out error).Single().Name);
            Assert.True(PartnersService.RemovePlace(new ActivityPlace { FiasId = "f1" }, out error));
            Assert.True(PartnersService.RemovePartner(reread, out error));
            // A second removal of the same partner returns false with error "Failure".
            Assert.False(PartnersService.RemovePartner(reread, out error));
            Assert.Equal("Failure", error);
            PartnersService.SavePartner(new Partner { PartnerId = "p2" }, out error);
            // A partner already stored fails; the rest of the list is still saved.
            Assert.False(PartnersService.SavePartners(new[] { new Partner { PartnerId = "p2" }, new Partner { PartnerId = "p3" } }.ToList(), false, out error));
            Assert.NotEqual("Success", error);
            // The two partners are p2, saved singly above, and p3 from the failed list.
            Assert.Equal(2, PartnersService.GetPartners(out _).Count);
            Assert.True(PartnersService.ClearPartners(out error), error);
            Assert.Empty(PartnersService.GetPartners(out error));
        }

        [DatabaseFact]
        public void ProductsAndDtos()
        {
            using (var db = new CsmDatabaseContext())
            {
                // Products are inserted directly through the context, then read back through the
                // service.
                db.Products.Add(new Product { Gtin = "04601234567890", Name = "Молоко", Multiplier = 6, TradeGtin = "14601234567897", Level = "1" });
                db.SaveChanges();
            }
            Assert.Equal("Молоко", ProductsService.GetProductByGtin("04601234567890", out string error).Name);
            var dto = ProductDto.FromModelList(ProductsService.GetProducts(out error)).Single();
            // DisplayName joins GTIN and name with ": ".
            Assert.Equal("04601234567890: Молоко", dto.DisplayName);
            Assert.Equal(6, dto.Multiplier);
            // An unknown GTIN gives a null product, and FromModel turns null into null.
            Assert.Null(ProductDto.FromModel(ProductsService.GetProductByGtin("0", out error)));
            // A code keeps its order, report and shift data through its DTO and back.
            var code = new Code { MarkingCodeId = "c1", OrderId = "o1", PrintReportId = "r1", ShiftNumber = "s1", CodeNumberInShift = 7, UpdId = "u1" };
            var back = CodeDto.ToModelList(CodeDto.FromModelList(new[] { code }.ToList())).Single();
            Assert.Equal(new object[] { "o1", "r1", "s1", 7, "u1" }, new object[] { back.OrderId, back.PrintReportId, back.ShiftNumber, back.CodeNumberInShift, back.UpdId });
            // A new Order with no status set shows the text "Статус не определен".
            Assert.Equal("Статус не определен", new Order().StatusName);
            Assert.True(ProductsService.ClearProducts(out error), error);
            Assert.Empty(ProductsService.GetProducts(out error));
        }
    }

    /// <summary>
    /// The helpers are compared with fixed 64-character lowercase hex digests, one of a string and
    /// one of a file's contents.
    /// </summary>
    public class SecureHashTests
    {
        [Fact]
        public void SecureHashOfStringAndFile()
        {
            Assert.Equal("8fb20ef63ced4145fc2e983ffe597d1dcff39154c3bf21f0fa9dde6a0c50fdc9", SecureHash.ComputeSHA256Hash("ab"));
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", SecureHash.ComputeSHA256HashFile(file));
        }
    }
}
