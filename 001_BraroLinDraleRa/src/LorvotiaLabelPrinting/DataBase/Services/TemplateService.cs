/*
 * Reads, adds, updates and deletes Template rows, each call with its own CsmDatabaseContext that
 * is disposed on return. Exceptions never escape: most methods report "Success" or the exception
 * message through a string, while GetTemplates and RemoveTemplateById report through a
 * NetworkError that stays code 0 "OK" on success and becomes code 3 with the message on failure.
 * Lookups for update and removal go by TemplateId, taken from a Template, a TemplateDto or a bare
 * string.
 */
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Entities;
using BraroLin.DraleRa.WelvaRia.DataBase;
using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.DraleRa.NetworkConnector.CommonModel.Dto;
using BraroLin.DraleRa.NetworkConnector;
using System.Windows;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services
{
    public static class TemplateService
    {
        public static List<Template> GetTemplates(out NetworkError error)
        {
            error = new NetworkError()
            {
                ErrorCode = 0,
                Error = "OK"
            };
            // A failed query leaves this empty list, so callers get an empty list with code 3, not
            // null.
            List<Template> templates = new List<Template>();

            try
            {
                using CsmDatabaseContext db = new CsmDatabaseContext();
                templates = db.Templates.ToList();
                return templates;
            }
            catch (Exception ex)
            {
                error.ErrorCode = 3;
                error.Error = ex.Message;
                return templates;
            }
        }

        public static Template GetTemplateById(string templateId, out string serviceError)
        {
            try
            {
                using CsmDatabaseContext db = new CsmDatabaseContext();
                // No match returns null with "Success"; only an exception gives null with a
                // message.
                Template template = db.Templates.Where(t => t.TemplateId == templateId).FirstOrDefault();
                serviceError = "Success";
                return template;
            }
            catch(Exception ex)
            {
                serviceError = ex.Message;
                return null;
            }
        }

        public static bool AddTemplate(Template newTemplate, out string serviceError)
        {
            try
            {
                using CsmDatabaseContext db = new CsmDatabaseContext();
                // TemplateId is not generated here, unlike SaveMapping, so the caller must set it;
                // a duplicate key makes SaveChanges throw and the method return false.
                db.Templates.Add(newTemplate);
                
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

        public static bool UpdateTemplate(Template newTemplate, out string serviceError)
        {
            try
            {
                using CsmDatabaseContext db = new CsmDatabaseContext();
                // Only name, mapping table, body and data source are copied; TemplateType and
                // Preview keep their stored values. An unknown id leaves template null, so the
                // first assignment throws and the call returns false.
                var template = db.Templates.Where(t => t.TemplateId == newTemplate.TemplateId).FirstOrDefault();
                template.TemplateName = newTemplate.TemplateName;
                template.MappingTable = newTemplate.MappingTable;
                template.TemplateBody = newTemplate.TemplateBody;
                template.DataSource = newTemplate.DataSource;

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

        public static bool RemoveTemplate(Template template, out string serviceError)
        {
            
            try
            {
                using CsmDatabaseContext db = new CsmDatabaseContext();
                
                // Only TemplateId of the argument is used, so its other fields may differ from the
                // stored row. An unknown id gives null, Remove throws and the call returns false.
                var removingTemplate = db.Templates.Where(t => t.TemplateId == template.TemplateId).FirstOrDefault();
                db.Templates.Remove(removingTemplate);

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

        public static bool RemoveTemplateById(string templateId, out NetworkError serviceError)
        {
            serviceError = new NetworkError()
            {
                ErrorCode = 0,
                Error = "OK"
            };

            try
            {
                using CsmDatabaseContext db = new CsmDatabaseContext();

                // Same removal as RemoveTemplate, but an unknown id or a failed save is reported
                // as code 3 with the message.
                var removingTemplate = db.Templates.Where(t => t.TemplateId == templateId).FirstOrDefault();
                db.Templates.Remove(removingTemplate);

                db.SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                serviceError.ErrorCode = 3;
                serviceError.Error = ex.Message;
                return false;
            }
        }

        public static bool RemoveTemplate(TemplateDto template, out string serviceError)
        {
            try
            {
                using CsmDatabaseContext db = new CsmDatabaseContext();
                // Takes the id from a TemplateDto; otherwise it behaves like the Template
                // overload.
                var removingTemplate = db.Templates.Where(t => t.TemplateId == template.TemplateId).FirstOrDefault();
                db.Templates.Remove(removingTemplate);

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
