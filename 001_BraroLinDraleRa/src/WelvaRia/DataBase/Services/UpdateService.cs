/*
 * Brings an existing SQLite database up to the tables, columns and register rows the program
 * expects, running raw SQL through one CsmDatabaseContext. Each step has its own try with an empty
 * catch, so a step that fails because its table, column or row already exists is skipped and the
 * next step still runs; this lets the method run again over the same file. Register rows are
 * name/value pairs with Name as the primary key, so inserting a name that is already present
 * throws and leaves the stored value untouched. Only an exception outside those blocks, such as
 * from the Registers count queries, is logged and returns false.
 */
using System;
using System.CodeDom;
using System.ComponentModel.Design;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Model;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;
using System.IO;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Services
{
    public static class UpdateService
    {
        public static bool CheckUpdates(ILog log)
        {
            try
            {
                var dataContext = new CsmDatabaseContext();
                try
                {
                    // There is no IF NOT EXISTS here, so once the table exists this throws. The
                    // log line is then skipped, which means it is written only when the table is
                    // actually created.
                    dataContext.Database.ExecuteSqlCommand(
                        "CREATE TABLE Registers ( Name nvarchar NOT NULL PRIMARY KEY, Value nvarchar )");
                    log.Info("Добавляем таблицу registers");
                }
                catch
                {
                }
                try
                {
                    dataContext.Database.ExecuteSqlCommand(
                        "CREATE TABLE IF NOT EXISTS NleProducts ( Id nvarchar NOT NULL PRIMARY KEY, Name nvarchar,ProductName nvarchar, PublicKey nvarchar, ProductNum integer )");
                    log.Info("Добавляем таблицу ");
                    // The table may already exist (a fresh database gets it from the initializer), so the
                    // seed rows go in whenever it is empty.
                    if (!dataContext.NleProducts.Any())
                    {
                        // Each seed row is saved separately, so if the second save fails the first
                        // row stays.
                        dataContext.NleProducts.Add(new NleProduct() { ProductName = "Поддержка скриптов", Id = "08de395b-bb36-47a5-80b9-0763e65063e3", ProductNum = 6, Name ="DesignerScripts", PublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEDQIAXV9plunQFsvPEC2B7XrGDG/fjmT+VoLpi6dZoP5UybsTCDtEzZ4RnjGfh3v+Q+UGWxGGKpgVhCktcACBGg==" });
                        dataContext.SaveChanges();
                        dataContext.NleProducts.Add(new NleProduct() { ProductName = "Конструктор этикеток", Id = "3aa6d1a6-f224-4f8e-b936-bef58a092acb", ProductNum = 2, Name="Designer", PublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEzGoapxEMDGE2MMej7DRkY6my0NrHu2MmfUX1lUb1PUcJhkfLOHD9g979st403L0hiLZwIVQbbctw5NOACrYHlw==" });
                        dataContext.SaveChanges();
                    }

                }
                catch
                {
                   
                }

                try
                {
                    // SQLite rejects ADD COLUMN for a column that already exists, so later runs
                    // throw here and skip the step. The default fills the column in existing rows.
                    dataContext.Database.ExecuteSqlCommand(
                        "ALTER TABLE  templates ADD COLUMN  MappingTable nvarchar default ''");
                    log.Info("Добавляем поле CodeNumberInShift");
                }
                catch
                {
                }


                // The count guards depend on the order of the inserts. Starting from an empty
                // table: 0<2 adds LicenseKey, 1<2 adds LicenseRequest, 2<3 adds LicensedPrinters,
                // 3<4 adds TemplatesPath, and 4<7 adds three more rows, giving 7. A table that
                // already has 7 rows skips every guard.
                if (dataContext.Registers.Count() < 2)
                {
                    try
                    {
                        var registerCommand =
                            @"INSERT INTO Registers (name)  VALUES (""LicenseKey"")";
                        dataContext.Database.ExecuteSqlCommand(registerCommand);
                    }
                    catch
                    {
                    }
                }


                if (dataContext.Registers.Count() < 2)
                {
                    try
                    {
                        var registerCommand =
                            @"INSERT INTO Registers (name)  VALUES (""LicenseRequest"")";
                        dataContext.Database.ExecuteSqlCommand(registerCommand);
                    }
                    catch
                    {
                    }
                }

                if (dataContext.Registers.Count() < 3)
                {
                    try
                    {
                        var registerCommand =
                            @"INSERT INTO Registers (name)  VALUES (""LicensedPrinters"")";
                        dataContext.Database.ExecuteSqlCommand(registerCommand);
                    }
                    catch
                    {
                    }
                }


                if (dataContext.Registers.Count() < 4)
                {
                    try
                    {
                        var registerCommand =
                            @"INSERT INTO Registers (name, value)  VALUES (""TemplatesPath"",""DxTemplates\"")";
                        dataContext.Database.ExecuteSqlCommand(registerCommand);
                        var documentsDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
                        var templatesPath = System.IO.Path.Combine(documentsDir,
                            @"Dorromex\LorvotiaLabel\DxTemplates");
                        string error;
                        // The placeholder inserted above is replaced with the full path under the
                        // common documents folder. For example, "C:\Users\Public\Documents"
                        // becomes "C:\Users\Public\Documents\Dorromex\LorvotiaLabel\DxTemplates".
                        RegistersService.SetRegisterValueByName("TemplatesPath", templatesPath, out error);
                    }
                    catch
                    {
                    }
                }


                if (dataContext.Registers.Count() < 7)
                {
                    try
                    {
                        // All three inserts share one try, so if the first throws, the other two
                        // are skipped.
                        var registerCommand =
                            @"INSERT INTO Registers (name)  VALUES (""ActivePrinters"")";
                        dataContext.Database.ExecuteSqlCommand(registerCommand);
                        registerCommand =
                            @"INSERT INTO Registers (name)  VALUES (""ActiveDocument"")";
                        dataContext.Database.ExecuteSqlCommand(registerCommand);
                        registerCommand =
                            @"INSERT INTO Registers (name)  VALUES (""NewLicenseRequest"")";
                        dataContext.Database.ExecuteSqlCommand(registerCommand);
                    }
                    catch
                    {
                    }
                }


                try
                {
                    string registerCommand;
                    var formattingSettings = new JsonSerializerSettings
                    {
                        ContractResolver = new CamelCasePropertyNamesContractResolver()
                    };
                    // Random GUIDs are used as user and password, stored as camelCase JSON and
                    // bound as a parameter. Because Name is the key, this succeeds only while no
                    // UserModel row exists, so stored credentials are kept.
                    var userModelJson =
                        JsonConvert.SerializeObject(
                            new UserModel
                            { User = Guid.NewGuid().ToString(), Password = Guid.NewGuid().ToString() },
                            formattingSettings);
                    registerCommand =
                        "INSERT INTO Registers (name,value)  VALUES ('UserModel',@value)";
                    dataContext.Database.ExecuteSqlCommand(registerCommand, new SQLiteParameter("@value", userModelJson));
                }
                catch
                {
                }

                try
                {
                    // This inserts UserModel with an empty value. It can succeed only when the row
                    // is still missing after the previous step; otherwise the key clash throws and
                    // the step is skipped.
                    var registerCommand =
                        @"INSERT INTO Registers (name,value)  VALUES (""UserModel"",""" + "" + @""")";
                    dataContext.Database.ExecuteSqlCommand(registerCommand);
                }
                catch
                {
                }

                try
                {
                    // A random ProductId is written once. Later runs hit the key and keep the
                    // first value.
                    string registerCommand =
                        "INSERT INTO Registers (name,value)  VALUES (\"ProductId\",@value)";
                    dataContext.Database.ExecuteSqlCommand(registerCommand,
                        new SQLiteParameter("@value", Guid.NewGuid().ToString()));
                }
                catch
                {
                }

                try
                {
                    // This and the following inserts add missing names with either an empty value,
                    // no value or a preset value. Names already present are left as they are.
                    string registerCommand =
                        "INSERT INTO Registers (name,value)  VALUES (\"ActiveTemplateId\",\"\")";
                    dataContext.Database.ExecuteSqlCommand(registerCommand);
                }
                catch
                {
                }

               

                try
                {
                    string registerCommand =
                        "INSERT INTO Registers (name,value)  VALUES (\"NLEAddress\",\"\")";
                    dataContext.Database.ExecuteSqlCommand(registerCommand);
                }
                catch
                {
                }
                
                try
                {
                    string registerCommand =
                        "INSERT INTO Registers (name,value)  VALUES (\"NLEInfo\",\"\")";
                    dataContext.Database.ExecuteSqlCommand(registerCommand);
                }
                catch
                {
                }
                try
                {
                    string registerCommand =
                        "INSERT INTO Registers (name)  VALUES (\"NLELicense\")";
                    dataContext.Database.ExecuteSqlCommand(registerCommand);
                }
                catch
                {
                }
                try
                {
                    string registerCommand =
                        "INSERT INTO Registers (name, value)  VALUES (\"LicenseServer\",\"https://licensing.example\")";
                    dataContext.Database.ExecuteSqlCommand(registerCommand);
                }
                catch
                {
                }
                
                try
                {
                    string registerCommand =
                        "INSERT INTO Registers (name, value)  VALUES (\"ScriptsLicense\",\"\")";
                    dataContext.Database.ExecuteSqlCommand(registerCommand);
                }
                catch
                {
                }

                try
                {
                    // An empty customer is serialized as camelCase JSON, encoded as UTF-8 and then
                    // Base64. Readers of CompanyInfo must Base64-decode the value before parsing
                    // the JSON.
                    var emptyInfo = new LicenseCustomer();
                    emptyInfo.CompanyINN = "";
                    emptyInfo.CompanyName = "";
                    emptyInfo.Email = "";

                    string registerCommand;
                    var formattingSettings = new JsonSerializerSettings
                    {
                        ContractResolver = new CamelCasePropertyNamesContractResolver()
                    };
                    var customerInfo = JsonConvert.SerializeObject(emptyInfo, formattingSettings);
                    var customerInfoBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(customerInfo));
                    registerCommand =
                        "INSERT INTO Registers (name ,value)  VALUES (\"CompanyInfo\",@value)";
                    dataContext.Database.ExecuteSqlCommand(registerCommand,
                        new SQLiteParameter("@value", customerInfoBase64));
                }
                catch
                {
                }
                try
                {
                    // These are plain CREATE TABLE statements, so the log line is written only on
                    // the run that first creates the table.
                    dataContext.Database.ExecuteSqlCommand(
                        "CREATE TABLE Services (ServiceId nvarchar (128) NOT NULL PRIMARY KEY, Name nvarchar, Address nvarchar, Port nvarchar)");
                    log.Info("Добавляем таблицу Services");
                }
                catch
                {
                }
                try
                {
                    dataContext.Database.ExecuteSqlCommand("CREATE TABLE Templates (TemplateId nvarchar (128) NOT NULL PRIMARY KEY, TemplateName nvarchar, TemplateBody nvarchar, DataSource nvarchar ,TemplateType integer , CreatedOn nvarchar ,Preview nvarchar)");
                    log.Info("Добавляем таблицу Templates");
                }
                catch
                {
                }
                
                try
                {
                    // This adds Preview to a templates table created without it. When the table
                    // came from the CREATE above it already has Preview, since SQLite compares
                    // column names case-insensitively, so the ALTER throws and is skipped.
                    dataContext.Database.ExecuteSqlCommand("alter table templates add column preview nvarchar");
                    log.Info("Добавляем таблицу Templates");
                }
                catch
                {
                }
                

              

                // This is reached after all steps, however many of them failed.
                return true;
            }
            catch (Exception e)
            {
                // This is reached only by errors outside the per-step blocks, such as a Registers
                // count query failing.
                log.Error("Ошибка проверки схемы БД", e);
                return false;
            }
        }
    }
}
