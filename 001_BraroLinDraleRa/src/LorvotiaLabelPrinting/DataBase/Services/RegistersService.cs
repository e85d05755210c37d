/*
 * Reads and writes named string values in the Registers table, one row per name.
 * GetRegisterValueByName and SetRegisterValueByName do the lookup by Name. The server-info methods
 * store an NLEServerInfo under "NLEInfo" as camel-case JSON encoded in Base64, so SetServerInfo
 * and GetServerInfo must stay paired, while the license methods work on fixed row names. Every set
 * path changes an existing row only; none inserts one. Each call opens its own CsmDatabaseContext
 * and turns exceptions into an error string or a NetworkError with ErrorCode 1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.LorvotiaLabelPrinting.ApiModel;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util;
using BraroLin.DraleRa.WelvaRia.DataBase;
using BraroLin.DraleRa.NetworkConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services
{
    public static class RegistersService
    {

        public static NLEServerInfo GetServerInfo(out NetworkError error)
        {
            try
            {
                // Assigned before the read so the out parameter holds an OK result when parsing
                // succeeds; the catch replaces it.
                error = new NetworkError()
                {
                    Error = "OK",
                    ErrorCode = 0
                };

                // The lookup's own error text is discarded; the stored value is the Base64 text
                // written by SetServerInfo and is decoded back to JSON before parsing.
                string serverInfo = GetRegisterValueByName("NLEInfo", out string _).DecodeBase64();

                // Property names are matched case-insensitively, so the camel-case JSON written by
                // SetServerInfo maps back without camel-case settings.
                return JsonConvert.DeserializeObject<NLEServerInfo>(serverInfo);
            }
            catch (Exception ex)
            {
                // ErrorCode 1 covers both a failed read and a failed parse.
                error = new NetworkError()
                {
                    Error = ex.Message,
                    ErrorCode = 1
                };

                return null;
            }
            
            
        }

        public static bool SetServerInfo(NLEServerInfo serverInfo, out NetworkError error)
        {

            // Set before the try because the success path never assigns error again.
            error = new NetworkError()
            {
                Error = "OK",
                ErrorCode = 0
            };

            try
            {
                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };

                // Camel-case names here must stay readable by GetServerInfo; for example, a
                // property Port would be written as "port".
                string serverInfoJson = JsonConvert.SerializeObject(serverInfo, settings);
                string serverInfoEncodedBase64 = serverInfoJson.EncodeBase64();
                // A missing "NLEInfo" row or a failed save is reported with ErrorCode 1.
                if (!SetRegisterValueByName("NLEInfo", serverInfoEncodedBase64, out string registerError))
                {
                    error = new NetworkError() { Error = registerError, ErrorCode = 1 };
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = new NetworkError()
                {
                    Error = ex.Message,
                    ErrorCode = 1
                };

                return false;
            }
        }

        public static bool ResetServerInfo(out NetworkError error)
        {
            error = new NetworkError()
            {
                Error = "OK",
                ErrorCode = 0
            };

            try
            {
                
                // Sets the value to null rather than deleting the row, so later Set calls still
                // find it. An inner failure is reported as in SetServerInfo.
                if (!SetRegisterValueByName("NLEInfo", null, out string registerError))
                {
                    error = new NetworkError() { Error = registerError, ErrorCode = 1 };
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = new NetworkError()
                {
                    Error = ex.Message,
                    ErrorCode = 1
                };

                return false;
            }
        }

        public static List<Register> GetRegisters(out string serviceError)
        {
            // Created before the try so a failure still returns an empty list along with the
            // exception message.
            List<Register> registers = new List<Register>();

            try
            {
                CsmDatabaseContext db = new CsmDatabaseContext();
                registers = db.Registers.ToList();
                serviceError = "Success";
                return registers;
            }
            catch (Exception ex)
            {
                serviceError = ex.Message;
                return registers;
            }
        }

        public static bool SaveLicense(string licenseKey, out string serviceError)
        {
            bool result = true;
            try
            {
                CsmDatabaseContext db = new CsmDatabaseContext();
                // Only overwrites the existing "LicenseKey" row; if it is missing, register is
                // null, the assignment throws and the method returns false with the message.
                var register = db.Registers.Where(r => r.Name == "LicenseKey").FirstOrDefault();
                register.Value = licenseKey;
                db.SaveChanges();
                serviceError = "Success";
                return result;
            }
            catch (Exception ex)
            {
                serviceError = ex.Message;
                return false;
            }
        }

        public static bool SaveRequest(string licenseRequest, out string serviceError)
        {
            bool result = true;
            try
            {
                CsmDatabaseContext db = new CsmDatabaseContext();
                // Writes the "NewLicenseRequest" row, which is a separate row from the
                // "LicenseRequest" one that GetLicenseRequest reads.
                var register = db.Registers.Where(r => r.Name == "NewLicenseRequest").FirstOrDefault();
                register.Value = licenseRequest;
                db.SaveChanges();
                serviceError = "Success";
                return result;
            }
            catch (Exception ex)
            {
                serviceError = ex.Message;
                return false;
            }
        }

        public static string GetLicenseRequest(out string serviceError)
        {
            try
            {
                CsmDatabaseContext db = new CsmDatabaseContext();
                // A missing row makes result null, so reading Value throws and the method returns
                // null with the exception message.
                var result = db.Registers.Where(r => r.Name == "LicenseRequest").FirstOrDefault();
                serviceError = "Success";
                return result.Value;
            }
            catch (Exception ex)
            {
                serviceError = ex.Message;
                return null;
            }
        }

        public static string GetRegisterValueByName(string registerName, out string serviceError)
        {
            try
            {
                CsmDatabaseContext db = new CsmDatabaseContext();
                // The two null cases differ by serviceError: a row whose Value is null returns
                // null with "Success", while a missing row returns null with the exception
                // message. Name is the key, so at most one row can match.
                var result = db.Registers.Where(r => r.Name == registerName).FirstOrDefault();
                serviceError = "Success";
                return result.Value;
            }
            catch (Exception ex)
            {
                serviceError = ex.Message;
                return null;
            }
        }

        public static bool SetRegisterValueByName(string registerName, string registerValue, out string serviceError)
        {
            try
            {
                CsmDatabaseContext db = new CsmDatabaseContext();
                // Changes an existing row only; passing null as the value stores null, which
                // ResetServerInfo relies on.
                var register = db.Registers.Where(r => r.Name == registerName).FirstOrDefault();
                register.Value = registerValue;
                db.SaveChanges();
                serviceError = "Success";
                return true;
            }
            catch (Exception ex)
            {
                serviceError = ex.Message;
                return false;
            }
        }
    }
}
