/*
 * Checks that a fresh database gets the expected registers and the two NLE product rows. It also
 * checks that running CheckUpdates again on it still returns true and adds no duplicate registers
 * or products.
 */
using System.Linq;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.WelvaRia.DataBase;
using BraroLin.DraleRa.WelvaRia.DataBase.Services;
using log4net;
using Xunit;

namespace BraroLin.DraleRa.Tests
{
    public class UpdateServiceTests
    {
        [DatabaseFact]
        public void FreshDatabaseGetsRegistersAndProducts()
        {
            Database.Fresh();

            var names = RegistersService.GetRegisters(out _).Select(r => r.Name).ToList();
            foreach (var name in new[] { "LicenseKey", "LicenseRequest", "UserModel", "ProductId", "LicenseServer", "CompanyInfo", "NLEInfo", "ActiveDocument", "NewLicenseRequest" })
                Assert.Contains(name, names);
            // The UserModel register starts with a value that contains a "user" key, checked
            // without regard to case.
            Assert.Contains("\"user\"", RegistersService.GetRegisterValueByName("UserModel", out _).ToLowerInvariant());
            using (var db = new CsmDatabaseContext())
                Assert.Equal(new[] { "Designer", "DesignerScripts" }, db.NleProducts.Select(p => p.Name).OrderBy(n => n).ToArray());

            int registers = names.Count;
            // Running the update check on an already prepared database succeeds and leaves the
            // register count and the two product rows unchanged.
            Assert.True(UpdateService.CheckUpdates(LogManager.GetLogger(GetType())));
            Assert.Equal(registers, RegistersService.GetRegisters(out _).Count);
            using (var db = new CsmDatabaseContext())
                Assert.Equal(2, db.NleProducts.Count());
        }
    }
}
