/*
 * Static data-access helpers for partners, activity places and regions. Each method opens its own
 * CsmDatabaseContext, performs one query or change, disposes the context and reports the outcome
 * through an out string. That string is "Success" after a normal finish, "Failure" when the row to
 * remove or update is missing, or the exception message otherwise. Every body runs inside a
 * try/catch, so no exception reaches the caller: list reads return an empty list on error, and
 * single lookups return null. Returned entities are no longer tracked after their context is
 * disposed, so edits must go back through the Save, Update or Remove methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Entities;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Dto;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Services
{
    public static class PartnersService
    {
        /// <summary>
        /// Loads every partner row into a list. If the query fails, the list stays empty and
        /// serviceError carries the exception message.
        /// </summary>
        public static List<Partner> GetPartners(out string serviceError)
        {
            var result = new List<Partner>();
            try
            {
                using var dataContext = new CsmDatabaseContext();

                result = dataContext.Partners.ToList();
                serviceError = "Success";
                return result;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return result;
            }
        }

        /// <summary>
        /// Follows the same pattern as GetPartners, over the ActivityPlaces table.
        /// </summary>
        public static List<ActivityPlace> GetActivityPlaces(out string serviceError)
        {
            var result = new List<ActivityPlace>();
            try
            {
                using var dataContext = new CsmDatabaseContext();

                result = dataContext.ActivityPlaces.ToList();
                serviceError = "Success";
                return result;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return result;
            }
        }

        /// <summary>
        /// Reads all partners first, then converts each one with PartnerDto.GetFromModel. The
        /// conversion's own error output is not looked at, so serviceError reflects only the query.
        /// If a conversion throws, the DTOs collected so far are returned together with the
        /// message.
        /// </summary>
        public static List<PartnerDto> GetPartnersDto(out string serviceError)
        {
            var modelList = new List<Partner>();
            var result = new List<PartnerDto>();
            try
            {
                using var dataContext = new CsmDatabaseContext();

                modelList = dataContext.Partners.ToList();
                // This is set before the loop. A throw inside the loop lands in the catch, which
                // overwrites it.
                serviceError = "Success";
                foreach (var partner in modelList)
                {
                    string error;
                    result.Add(PartnerDto.GetFromModel(partner, out error));
                }
                    
                return result;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return result;
            }
        }

        /// <summary>
        /// Returns the first partner whose Inn equals inn, or null when none matches. A failure
        /// also returns null, so callers tell the two cases apart by serviceError.
        /// </summary>
        public static Partner GetPartnerByInn(string inn, out string serviceError)
        {
            try
            {
                using var dataContext = new CsmDatabaseContext();

                var result = dataContext.Partners.Where(ps => ps.Inn==inn).FirstOrDefault();
                serviceError = "Success";
                return result;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return null;
            }
        }
        
        

        /// <summary>
        /// The collection initializer calls Add on the Partners set of a fresh context, so
        /// SaveChanges issues an INSERT. An insert that breaks a key or constraint throws, and the
        /// method returns false with the message.
        /// </summary>
        public static  bool SavePartner(Partner newPartner, out string serviceError)
        {
            try
            {
                using var dataContext = new CsmDatabaseContext()
                {
                    Partners = { newPartner }
                };
                dataContext.SaveChanges();
                serviceError = "Success";
                return true;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }
        
        /// <summary>
        /// Works like SavePartner for places. A place whose FiasId is already stored fails on its
        /// key and returns false.
        /// </summary>
        public static  bool SavePlace(ActivityPlace newPlace, out string serviceError)
        {
            try
            {
                using var dataContext = new CsmDatabaseContext()
                {
                    ActivityPlaces = { newPlace }
                };
                dataContext.SaveChanges();
                serviceError = "Success";
                return true;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Only the DTO's PartnerId is used; Find looks up the row by key. When no row has that id,
        /// nothing is deleted and "Failure" is returned.
        /// </summary>
        public static bool RemovePartner(PartnerDto removingPartner,out string serviceError)
        {
            try
            {
                using var dataContext = new CsmDatabaseContext();
                var partnerToRemove = dataContext.Partners.Find(removingPartner.PartnerId);
                if (partnerToRemove == null)
                {
                    serviceError = "Failure"; 
                    return false;
                }
                dataContext.Partners.Remove(partnerToRemove);
                dataContext.SaveChanges();
                serviceError = "Success";
                return true;
            }
            catch (Exception e)
            {
                serviceError = e.Message; 
                return false;
            }
        }
        
        /// <summary>
        /// Works like RemovePartner, but keyed by FiasId.
        /// </summary>
        public static bool RemovePlace(ActivityPlace removingPlace,out string serviceError)
        {
            try
            {
                using var dataContext = new CsmDatabaseContext();
                var placeToRemove = dataContext.ActivityPlaces.Find(removingPlace.FiasId);
                if (placeToRemove == null)
                {
                    serviceError = "Failure"; 
                    return false;
                }
                dataContext.ActivityPlaces.Remove(placeToRemove);
                dataContext.SaveChanges();
                serviceError = "Success";
                return true;
            }
            catch (Exception e)
            {
                serviceError = e.Message; 
                return false;
            }
        }

        /// <summary>
        /// Loads the stored partner by PartnerId and copies the DTO fields onto it. Because the
        /// entity is tracked, SaveChanges writes an UPDATE of the changed columns. A null Address
        /// or OrganizationRegion throws before SaveChanges, so nothing is written and the message
        /// comes back with false.
        /// </summary>
        public static bool UpdatePartner(PartnerDto updatingPartner, out string serviceError)
        {
            try
            {
                using var dataContext = new CsmDatabaseContext();
                var partnerToUpdate =dataContext.Partners.Find(updatingPartner.PartnerId);
                if (partnerToUpdate == null)
                {
                    serviceError = "Failure"; 
                    return false;
                }
                var formattingSettings = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };
                // FullAddress keeps the structured address as camelCase JSON, while Address below
                // gets a flat readable string.
                var addressJson = JsonConvert.SerializeObject(updatingPartner.Address, formattingSettings);
                partnerToUpdate.FullAddress = addressJson;
                partnerToUpdate.EdoId = updatingPartner.EdoId;
                partnerToUpdate.Email = updatingPartner.Email;
                partnerToUpdate.Inn = updatingPartner.Inn;
                partnerToUpdate.Kpp = updatingPartner.Kpp;
                partnerToUpdate.Name = updatingPartner.Name;
                partnerToUpdate.Phone = updatingPartner.Phone;
                var address = updatingPartner.Address;
                // The separators mix ", " and ",  ". For example, Index 123456, region R, district
                // D, town T, street S, house H and apartment A give "123456, R,  D, T, S,  H,  A".
                partnerToUpdate.Address = address.Index + ", " + address.OrganizationRegion.Name + ",  " +
                                          address.District + ", " + address.Town + ", " + address.Street + ",  " +
                                          address.House + ",  " + address.Appartment;
                dataContext.SaveChanges();
                serviceError = "Success";
                return true;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
            
        }

        /// <summary>
        /// Each partner is saved in its own context, so one failure does not stop the rest; the
        /// method then returns false with the partners' errors. isClear is not read.
        /// </summary>
        public static bool SavePartners(List<Partner> partnerList, bool isClear, out string serviceError)
        {
            var result = true;
            try
            {
                
                using var dataContext = new CsmDatabaseContext();
                var errors = new List<string>();
              
                foreach (var partner in partnerList)
                {
                    string error;
                    if (!SavePartner(partner, out error))
                    {
                        result = false;
                        errors.Add(error);
                    }
                }
               dataContext.SaveChanges();
                // When two partners fail with messages "m1" and "m2", serviceError becomes "m1;
                // m2".
                serviceError = result ? "Success" : string.Join("; ", errors);
                return result;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }
        
        /// <summary>
        /// Enumerating the set loads every partner and marks each one Deleted. A single SaveChanges
        /// then deletes them all, and EF6 runs it in one transaction, so a failure removes none.
        /// </summary>
        public static bool ClearPartners( out string serviceError)
        {
            try
            {
                using var dataContext = new CsmDatabaseContext();
                foreach (var partner in dataContext.Partners)
                {
                   dataContext.Partners.Remove(partner);
                }
                dataContext.SaveChanges();
                serviceError = "Success";
                return true;
            }
            catch (Exception e)
            {
                serviceError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Copies every region into an ObservableCollection. error starts as "OK". On failure it
        /// holds a fixed prefix followed by the exception's full text, and null is returned rather
        /// than an empty collection.
        /// </summary>
        public static ObservableCollection<Region> GetRegions(out string error)
        {
            error = "OK"; 
            var regions = new ObservableCollection<Region>();
            try
            {
                using var dataContext = new CsmDatabaseContext();
                foreach (var region in dataContext.Regions)
                {
                    regions.Add(region);
                }

                return regions;
            }
            catch (Exception e)
            {
                error = $"Ошибка получения регионов {e}" ;
                return null;
            }
        }
    }
}
