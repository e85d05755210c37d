/*
 * Asks the license server for a message of a given type for this device and product version. The
 * request is built from the device id and version, serialized with camel-case names and posted to
 * the address held in the LicenseServer register plus "/GetMessage". The reply body is then
 * deserialized back into an InfoMessage.
 */
using DeviceId;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.LorvotiaLabelPrinting;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util;
using BraroLin.DraleRa.NetworkConnector;
using System;
using System.Collections.Generic;
using System.Security.Policy;
using ConnectorError = BraroLin.DraleRa.NetworkConnector.NetworkError;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services
{
    public static partial class MessagesService
    {
        public static InfoMessage CheckMessages(int type, out ConnectorError error)
        {
            string deviceId = WelvaRia.Model.CustomLicenseModel.GetDeviceID();
            string version = VersionConsts.CommonVersion.ToString();

            // Serves both as the request body and as the return value when the server reports an
            // error.
            InfoMessage responseMessage = new InfoMessage()
            {
                ProductID = "PRODUCT_ID_PLACEHOLDER",
                DeviceId = deviceId,
                MessageType = type,
                Version = version
            };

            error = new ConnectorError()
            {
                Error = "OK",
                ErrorCode = 0
            };

            try 
            {

                Dictionary<string, string> headers = new Dictionary<string, string>();

                string serverInfo = RegistersService.GetRegisterValueByName("LicenseServer", out string _);
                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                };

                string serverAddress = serverInfo + "/GetMessage";
                string requestBody = JsonConvert.SerializeObject(responseMessage, settings);
                NetworkingResponse networkingResponse = Networking.SendPostRequest(serverAddress, requestBody, headers);

                // On a transport or server error the code is 2 and the method returns the
                // unchanged request object, not null, so callers must check error to tell a reply
                // from the echoed request.
                if (networkingResponse.GlobalError.ErrorCode != 0)
                {
                    error.ErrorCode = 2;
                    error.Error = networkingResponse.GlobalError.Error;
                }
                else
                {
                    responseMessage = JsonConvert.DeserializeObject<InfoMessage>(networkingResponse.Body);
                    return responseMessage;
                }

                return responseMessage;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed deserialization, gives code 500 and null.
                error.ErrorCode = 500;
                error.Error = "Внутренняя ошибка: " + ex.ToString();
                return null;
            }
        }
    }
}
