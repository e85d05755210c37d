/*
 * Drives internal view models of the program through reflection against a fresh database. The
 * settings test loads values from registers, changes some and saves them through the command. The
 * import test runs a CSV import and checks the stored products. A last test lists the sticker
 * field names used for CSV mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Model;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util.Mapping;
using Newtonsoft.Json;
using Xunit;

namespace BraroLin.DraleRa.Tests
{
    public class ViewModelTests
    {
        [DatabaseFact]
        public void SettingsLoadAndSave()
        {
            Database.Fresh();
            // LicenseServer is stored as plain text, while CompanyInfo is stored as Base64-encoded
            // JSON of a LicenseCustomer.
            RegistersService.SetRegisterValueByName("LicenseServer", "http://127.0.0.1:1", out _);
            var stored = new LicenseCustomer { CompanyName = "ООО Ромашка", CompanyINN = "7700000001", Email = "r@example.org" };
            RegistersService.SetRegisterValueByName("CompanyInfo", JsonConvert.SerializeObject(stored).EncodeBase64(), out _);

            // SettingsViewModel is internal to the program: its window creates it.
            var type = typeof(BraroLin.DraleRa.WelvaRia.View.MainWindow).Assembly.GetType("BraroLin.DraleRa.WelvaRia.ViewModel.SettingsViewModel");
            object viewModel = Activator.CreateInstance(type, nonPublic: true);
            // Reads a named property of the view model by reflection, since its type is not
            // visible to the tests.
            Func<string, object> get = name => type.GetProperty(name).GetValue(viewModel);
            Assert.Equal("http://127.0.0.1:1", get("LicenseServer"));
            Assert.Equal("ООО Ромашка", get("CompanyName"));
            Assert.Equal("7700000001", get("CompanyINN"));
            Assert.Equal("r@example.org", get("CompanyEmail"));

            bool closed = false;
            // The view model reports closing through this callback, and the test records the flag
            // it passes.
            type.GetProperty("Close").SetValue(viewModel, new Action<bool>(result => closed = result));
            type.GetProperty("LicenseServer").SetValue(viewModel, "http://127.0.0.1:2");
            type.GetProperty("CompanyName").SetValue(viewModel, "ООО Лютик");
            ((ICommand)get("SetSettingsCommand")).Execute(null);

            // Saving closes with true, writes the new license server and re-encodes the company
            // info. The INN, which was left untouched, is kept alongside the changed name.
            Assert.True(closed);
            Assert.Equal("http://127.0.0.1:2", RegistersService.GetRegisterValueByName("LicenseServer", out _));
            var saved = JsonConvert.DeserializeObject<LicenseCustomer>(RegistersService.GetRegisterValueByName("CompanyInfo", out _).DecodeBase64());
            Assert.Equal("ООО Лютик", saved.CompanyName);
            Assert.Equal("7700000001", saved.CompanyINN);
        }

        [DatabaseFact]
        public void ImportStoresNomenclature()
        {
            Database.Fresh();
            using (var db = new WelvaRia.DataBase.CsmDatabaseContext())
            {
                // A product with the same GTIN as the first CSV row but a different name shows
                // whether the import overwrites it.
                db.Products.Add(new WelvaRia.DataBase.Model.Entities.Product { Gtin = "04601234567890", Name = "Старое имя" });
                db.SaveChanges();
            }
            var type = typeof(BraroLin.DraleRa.WelvaRia.View.MainWindow).Assembly.GetType("BraroLin.DraleRa.WelvaRia.ViewModel.ImportViewModel");
            Func<string, object> import = path =>
            {
                // The constructor is non-public and takes two arguments; the test passes null and
                // 0.
                object viewModel = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { null, 0 }, null);
                type.GetProperty("FilePath").SetValue(viewModel, path);
                // The message shown after the import cannot show under Mono.
                try { ((ICommand)type.GetProperty("OkCommand").GetValue(viewModel)).Execute(null); }
                catch (Exception) { }
                return viewModel;
            };

            import(Path.GetFullPath("missing-nomenclature.csv"));
            // Importing a file that does not exist leaves the stored products as they were.
            Assert.Equal("Старое имя", WelvaRia.DataBase.Services.ProductsService.GetProducts(out _).Single().Name);

            string file = Path.GetFullPath("nomenclature.csv");
            // The file is semicolon-separated with a header row. Row 04601234567890 renames the
            // existing product to "Молоко", and row 04601234567891 adds "Кефир".
            File.WriteAllText(file, "GTIN;Наименование товара;Страна\r\n04601234567890;Молоко;Россия\r\n04601234567891;Кефир;Беларусь\r\n");
            var shown = (IEnumerable<WelvaRia.DataBase.Model.Dto.ProductDto>)type.GetProperty("ImportProducts").GetValue(import(file));

            var products = WelvaRia.DataBase.Services.ProductsService.GetProducts(out _).OrderBy(p => p.Gtin).Select(p => p.Gtin + " " + p.Name);
            Assert.Equal(new[] { "04601234567890 Молоко", "04601234567891 Кефир" }, products);
            // ImportProducts starts with an "Все продукты" entry, followed by the file's rows in
            // file order.
            Assert.Equal(new[] { "Все продукты", "Молоко", "Кефир" }, shown.Select(p => p.Name).ToArray());
        }

        [Fact]
        public void StickerFieldsAreListed()
        {
            // The sticker field list includes the string, date and number fields but not the
            // private "_log" field.
            var fields = CsvDataMapping.getStickerFields();
            foreach (var name in new[] { "Gtin", "ProductName", "StringField1", "StringField6", "DateTimeField2", "Multiplier" })
                Assert.Contains(name, fields);
            Assert.DoesNotContain("_log", fields);
        }
    }
}
