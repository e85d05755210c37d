/*
 * Reads and edits Mapping rows, each call through a new CsmDatabaseContext that is disposed when
 * the call ends. Every method catches all exceptions and reports through serviceError, which is
 * "Success" on success or the exception message otherwise. Updates and removals find the row by
 * Name, not by MappingId.
 */
using BraroLin.DraleRa.WelvaRia.DataBase;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Dto;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services
{
    public static class MappingsService
    {

        public static List<Mapping> GetMappings(out string serviceError)
        {
            // Created before the try so a failed query still returns an empty list, never null.
            List<Mapping> mappings = new List<Mapping>();
            try
            {
                using CsmDatabaseContext db = new CsmDatabaseContext();
                mappings = db.Mappings.ToList();
                serviceError = "Success";
                return mappings;
            }
            catch (Exception ex)
            {
                serviceError = ex.Message;
                return mappings;
            }
        }

        public static bool SaveMapping(Mapping newMapping, out string serviceError)
        {
            try
            {
                using CsmDatabaseContext db = new CsmDatabaseContext();
                // Any MappingId the caller set is overwritten with a new GUID string, and the
                // passed object keeps that new id after the call.
                newMapping.MappingId = Guid.NewGuid().ToString();
                db.Mappings.Add(newMapping);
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

        public static bool UpdateMapping(MappingDto newMapping, out string serviceError)
        {
            try
            {
                using CsmDatabaseContext db = new CsmDatabaseContext();
                // Only JsonInfo is copied. With duplicate names the first match is changed; with
                // no match currentMapping is null, the next line throws and the call returns false
                // with that message.
                var currentMapping = db.Mappings.Where(m => m.Name == newMapping.Name).FirstOrDefault();
                currentMapping.JsonInfo = newMapping.JsonInfo;
                db.SaveChanges();
                serviceError = "Success";
                return true;
            }
            catch(Exception ex)
            {
                serviceError = ex.Message;
                return false;
            }
        }


        public static bool RemoveMapping(MappingDto removingMapping, out string serviceError)
        {
            try
            {
                using CsmDatabaseContext db = new CsmDatabaseContext();
                // With no row of that name, mapping is null, Remove throws and the call returns
                // false.
                var mapping = db.Mappings.Where(m => m.Name == removingMapping.Name).FirstOrDefault();
                db.Mappings.Remove(mapping);
                db.SaveChanges();
                serviceError = "Success";
                return true;
            }
            catch(Exception ex)
            {
                serviceError = ex.Message;
                return false;
            }
        }
    }
}
