/*
 * Static helpers for the Products table that follow the same pattern as the partner helpers. Each
 * call opens its own context, reports "Success" or the exception message through serviceError and
 * lets no exception escape. SaveProducts inserts or renames products by Gtin, which is the key
 * given to Find. ClearProducts deletes every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;

namespace BraroLin.DraleRa.WelvaRia.DataBase.Services
{
    public static class ProductsService
    {
        /// <summary>
        /// Returns every product, or an empty list together with the exception message on failure.
        /// </summary>
        public static List<Product> GetProducts(out string serviceError)
        {
            var result = new List<Product>();
            try
            {
                using var dataContext = new CsmDatabaseContext();

                result = dataContext.Products.ToList();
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
        /// Returns null both when no product has this Gtin and when the query fails; serviceError
        /// tells the two cases apart.
        /// </summary>
        public static  Product GetProductByGtin(string gtin, out string serviceError)
        {
            
            try
            {
                using var dataContext = new CsmDatabaseContext();

                var result =dataContext.Products.Where(ps=>ps.Gtin == gtin).FirstOrDefault();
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
        /// A product with a new Gtin is added and a stored one gets the new name, all in one
        /// SaveChanges.
        /// </summary>
        public static bool SaveProducts(IEnumerable<Product> products, out string serviceError)
        {
            try
            {
                using var dataContext = new CsmDatabaseContext();
                foreach (var product in products)
                {
                    // Find also sees entities already added in this context. If one Gtin appears
                    // twice, for example (A, "x") then (A, "y"), the first is added and the second
                    // only renames it, so one row A named "y" is saved.
                    var stored = dataContext.Products.Find(product.Gtin);
                    if (stored == null)
                        dataContext.Products.Add(product);
                    else
                        stored.Name = product.Name;
                }
                // All inserts and renames are committed in one SaveChanges. If it fails, none of
                // the batch is stored.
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
        /// Marks every loaded product Deleted and removes them in one SaveChanges, as ClearPartners
        /// does.
        /// </summary>
        public static bool ClearProducts(out string serviceError)
        {
            try
            {
                using var dataContext = new CsmDatabaseContext();
                foreach (var product in dataContext.Products)
                {
                    dataContext.Products.Remove(product);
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
    }
}
