using System;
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
            RegistersService.SetRegisterValueByName("LicenseServer", "http://127.0.0.1:1", out _);
            var stored = new LicenseCustomer { CompanyName = "ООО Ромашка", CompanyINN = "7700000001", Email = "r@example.org" };
            RegistersService.SetRegisterValueByName("CompanyInfo", JsonConvert.SerializeObject(stored).EncodeBase64(), out _);

            // SettingsViewModel is internal to the program: its window creates it.
            var type = typeof(BraroLin.DraleRa.WelvaRia.View.MainWindow).Assembly.GetType("BraroLin.DraleRa.WelvaRia.ViewModel.SettingsViewModel");
            object viewModel = Activator.CreateInstance(type, nonPublic: true);
            Func<string, object> get = name => type.GetProperty(name).GetValue(viewModel);
            Assert.Equal("http://127.0.0.1:1", get("LicenseServer"));
            Assert.Equal("ООО Ромашка", get("CompanyName"));
            Assert.Equal("7700000001", get("CompanyINN"));
            Assert.Equal("r@example.org", get("CompanyEmail"));

            bool closed = false;
            type.GetProperty("Close").SetValue(viewModel, new Action<bool>(result => closed = result));
            type.GetProperty("LicenseServer").SetValue(viewModel, "http://127.0.0.1:2");
            type.GetProperty("CompanyName").SetValue(viewModel, "ООО Лютик");
            ((ICommand)get("SetSettingsCommand")).Execute(null);

            Assert.True(closed);
            Assert.Equal("http://127.0.0.1:2", RegistersService.GetRegisterValueByName("LicenseServer", out _));
            var saved = JsonConvert.DeserializeObject<LicenseCustomer>(RegistersService.GetRegisterValueByName("CompanyInfo", out _).DecodeBase64());
            Assert.Equal("ООО Лютик", saved.CompanyName);
            Assert.Equal("7700000001", saved.CompanyINN);
        }

        [Fact]
        public void StickerFieldsAreListed()
        {
            var fields = CsvDataMapping.getStickerFields();
            foreach (var name in new[] { "Gtin", "ProductName", "StringField1", "StringField6", "DateTimeField2", "Multiplier" })
                Assert.Contains(name, fields);
            Assert.DoesNotContain("_log", fields);
        }
    }
}
