/*
 * Reads, adds and deletes address-and-port service rows through CsmDatabaseContext. Each method
 * opens and disposes its own context, so no state is shared between calls. Exceptions are caught
 * rather than thrown. GetServices reports them through a NetworkError, and the other methods
 * report them through a false return and a message string.
 */
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Dto;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Model.Entities;
using BraroLin.DraleRa.WelvaRia.DataBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services
{
  public static class ApiServicesService
  {
    public static List<ApiService> GetServices(out NetworkConnector.NetworkError error)
    {
      var result = new List<ApiService>();
      // Starts as code 0 with "OK", and only a caught exception changes it.
      error = new NetworkConnector.NetworkError { ErrorCode = 0, Error = "OK" };

      try
      {
        using (var dbContext = new CsmDatabaseContext())
        {
          result = dbContext.Services.ToList();
          return result;
        }
      }
      catch (Exception e)
      {
        error.Error = e.Message;
        // On failure the caller gets code 3 with the exception message, plus the empty list
        // created above.
        error.ErrorCode = 3;
        return result;
      }
    }

    public static bool RemoveService(ServiceInfoDto serviceDto, out string serviceError)
    {
      try
      {
        using (var dbContext = new CsmDatabaseContext())
        {
          // Matches on both address and port, so if several rows match, only the first is deleted.
          var service = dbContext.Services.Where(s => s.Address == serviceDto.Address && s.Port == serviceDto.Port).FirstOrDefault();
          // Preset to the not-found message and overwritten only after a delete, so a missing row
          // still returns true; false means an exception occurred.
          serviceError = "Служба не найдена";

          if (service != null)
          {
            dbContext.Services.Remove(service);
            dbContext.SaveChanges();
            serviceError = "Успешно";
          }
        }

        return true;
      }
      catch (Exception e)
      {
        serviceError = e.Message;
        return false;
      }
    }

    public static bool RemoveServiceByIp(string address, string port, out string serviceError)
    {
      try
      {
        using (var dbContext = new CsmDatabaseContext())
        {
          var service = dbContext.Services.Where(s => s.Address == address && s.Port == port).FirstOrDefault();
          dbContext.Services.Remove(service);
          dbContext.SaveChanges();

          serviceError = "Success";
        }

        return true;
      }
      catch (Exception e)
      {
        serviceError = e.Message;
        return false;
      }
    }

    public static bool AddService(string address, string port, out string serviceError)
    {
      var newService = new ApiService()
      {
        ServiceId = Guid.NewGuid().ToString(),
        Address = address,
        Port = port
      };

      try
      {
        // The collection initializer calls Services.Add, so SaveChanges inserts the new row with a
        // fresh GUID string as its id.
        using (var dbContext = new CsmDatabaseContext() { Services = { newService } })
        {
          dbContext.SaveChanges();
          serviceError = "Success";
          return true;
        }
      }
      catch (Exception e)
      {
        serviceError = e.Message;
        return false;
      }
    }
  }
}
