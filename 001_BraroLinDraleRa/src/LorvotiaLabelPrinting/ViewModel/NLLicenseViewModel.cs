/*
 * Activates a license either for the local label designer or for a remote service reached through
 * ApiProcessor, and the isLocal flag given to the constructor picks the path in every later
 * method. The constructor fills the bindable state: a workplace caption, the product list from the
 * database with its last row preselected, and customer details read from a base64-encoded JSON
 * register value. Offline activation loads a license file the user picks and either checks it
 * locally against a fixed product id and public key or sends it base64-encoded to the service.
 * Online activation builds an encoded request through GetLicenseRequest, sends it as a GET to the
 * server address stored in the register, and then checks or forwards the response the same way.
 * Outcomes reach the user only through message boxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Model;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util;
using BraroLin.DraleRa.LorvotiaLabelPrinting.View;
using BraroLin.DraleRa.WelvaRia.DataBase;
using BraroLin.DraleRa.WelvaRia.DataBase.Model.Entities;
using BraroLin.DraleRa.WelvaRia.Model;
using BraroLin.DraleRa.WelvaRia.Util;
using BraroLin.DraleRa.NetworkConnector;
using BraroLin.DraleRa.NetworkConnector.CommonModel;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel
{
    /// <summary>
    /// Derives from DependencyObject so the view can bind to its dependency properties; like any
    /// DependencyObject it must be created and used on the thread that owns it.
    /// </summary>
    public class NlLicenseViewModel : DependencyObject
    {
        public static readonly DependencyProperty WorkplaceProperty =
            DependencyProperty.Register("Workplace", typeof (string), typeof (NlLicenseViewModel),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Assigned only when the view model is not local; the local branches of every method never
        /// read it.
        /// </summary>
        private ApiProcessor _api;
        private bool _isLocal;

        public static readonly DependencyProperty PurchaseCodeProperty =
            DependencyProperty.Register("PurchaseCode", typeof (string), typeof (NlLicenseViewModel),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CompanyNameProperty =
            DependencyProperty.Register("CompanyName", typeof (string), typeof (NlLicenseViewModel),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CompanyINNProperty =
            DependencyProperty.Register("CompanyINN", typeof (string), typeof (NlLicenseViewModel),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty CompanyEmailProperty =
            DependencyProperty.Register("CompanyEmail", typeof (string), typeof (NlLicenseViewModel),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DeviceIdProperty =
            DependencyProperty.Register("DeviceId", typeof (string), typeof (NlLicenseViewModel),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SelectedNleProductProperty =
            DependencyProperty.Register("SelectedNleProduct", typeof (NleProduct), typeof (NlLicenseViewModel),
                new PropertyMetadata(null));

        /// <summary>
        /// Registered under the name "NleProductList", which matches the CLR property below, so
        /// bindings use that name and not the field's name.
        /// </summary>
        public static readonly DependencyProperty NleProductsProperty =
            DependencyProperty.Register("NleProductList", typeof (ObservableCollection<NleProduct>),
                typeof (NlLicenseViewModel), new PropertyMetadata(null));

        public string Workplace
        {
            get { return (string) GetValue(WorkplaceProperty); }
            set { SetValue(WorkplaceProperty, value); }
        }

        public string PurchaseCode
        {
            get { return (string) GetValue(PurchaseCodeProperty); }
            set { SetValue(PurchaseCodeProperty, value); }
        }

        public string CompanyName
        {
            get { return (string) GetValue(CompanyNameProperty); }
            set { SetValue(CompanyNameProperty, value); }
        }

        public string CompanyINN
        {
            get { return (string) GetValue(CompanyINNProperty); }
            set { SetValue(CompanyINNProperty, value); }
        }

        public string CompanyEmail
        {
            get { return (string) GetValue(CompanyEmailProperty); }
            set { SetValue(CompanyEmailProperty, value); }
        }

        public string DeviceId
        {
            get { return (string) GetValue(DeviceIdProperty); }
            set { SetValue(DeviceIdProperty, value); }
        }

        public NleProduct SelectedNleProduct
        {
            get { return (NleProduct) GetValue(SelectedNleProductProperty); }
            set { SetValue(SelectedNleProductProperty, value); }
        }

        public ObservableCollection<NleProduct> NleProductList
        {
            get { return (ObservableCollection<NleProduct>) GetValue(NleProductsProperty); }
            set { SetValue(NleProductsProperty, value); }
        }

        public DelegateCommand SetOfflineLicenseCommand { get; set; }
        public DelegateCommand SetOnlineLicenseCommand { get; set; }

        /// <summary>
        /// The steps inside the try run in order, and an exception at any step skips all the steps
        /// after it, but DeviceId is still set at the end.
        /// </summary>
        public NlLicenseViewModel(ApiProcessor apiProcessor, bool isLocal, string deviceId)
        {
            try
            {
                _isLocal = isLocal;
                // The local caption contains the word that GetLicenseRequest searches for, so this
                // text also decides which product a request asks for.
                if (_isLocal)
                {
                    Workplace = "Лицензирование: конструктор этикеток";
                }
                else
                {
                    Workplace =
                        $"Лицензирование: cлужба автоматической печати: {apiProcessor.Requests._nlServiceSever}";
                }

                // Only the remote variant keeps the ApiProcessor and asks the host for its device
                // id.
                if (!isLocal)
                {
                    _api = apiProcessor;
                    NetworkError error;
                    DeviceId = _api.GetHostInfo(out error).DeviceId;
                }


                var context = new CsmDatabaseContext();
                NleProductList = new ObservableCollection<NleProduct>();

                // Copies every product row from the database context into the observable
                // collection the view binds to.
                foreach (var item in context.NleProducts)
                {
                    NleProductList.Add(item);
                }
                // Last() throws InvalidOperationException on an empty table; the catch then ends
                // the try here, so the commands and customer fields below are not set.
                SelectedNleProduct = NleProductList.Last();

                SetOfflineLicenseCommand = new DelegateCommand(OnSetOfflineLicense);
                SetOnlineLicenseCommand = new DelegateCommand(OnSetOnlineLicense);

                // Empty strings, not null, so that a request built without a stored CompanyInfo
                // value still carries defined customer fields.
                CompanyINN = "";
                CompanyName = "";
                CompanyEmail = "";

                string registerError;
                // The register holds CompanyInfo as base64 text of a JSON LicenseCustomer; null
                // means no value is stored and the fields stay empty.
                string valueStr = RegistersService.GetRegisterValueByName("CompanyInfo", out registerError);

                if (valueStr != null)
                {
                    var jsonSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
                    var companyInfo = JsonConvert.DeserializeObject<LicenseCustomer>(valueStr.DecodeBase64());
                    CompanyINN = companyInfo.CompanyINN;
                    CompanyName = companyInfo.CompanyName;
                    CompanyEmail = companyInfo.Email;

                }

            }
            catch (Exception)
            {
                // ignored
            }

            // Runs after the try in every case, so the id passed in replaces any id fetched from
            // the host above.
            DeviceId = deviceId;
        }

        /// <summary>
        /// Lets the user pick a license file and applies it locally or on the service; results are
        /// shown in message boxes, and the local error value is not returned to any caller.
        /// </summary>
        private void OnSetOfflineLicense()
        {
            var error = new NetworkError { Error = "OK", ErrorCode = 0 };

            try
            {
                var op = new OpenFileDialog();
                bool? res = op.ShowDialog();
                // ShowDialog returns null or false when the user cancels, and then nothing
                // happens.
                if (res == true)
                {

                    if (!System.IO.File.Exists(op.FileName))
                    {
                        return;
                    }

                    var licenseText = System.IO.File.ReadAllText(op.FileName, System.Text.Encoding.UTF8);
                    // Parses the file as a license; text that is not a valid license throws here
                    // and goes to the catch before anything is sent or checked.
                    Standard.Licensing.License.Load(licenseText);

                    // The remote service receives the license as base64 text, while the local
                    // check below reads the file itself from its path.
                    var licenseString = licenseText.EncodeBase64();

                    if (_isLocal)
                    {
                        // Validates the file against the fixed product id and public key and
                        // reports the outcome in error, whose ErrorCode 0 means success.
                        LicenseService.IsLicenseFileValid(
                            "<product-id>",
                            "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEzGoapxEMDGE2MMej7DRkY6my0NrHu2MmfUX1lUb1PUcJhkfLOHD9g979st403L0hiLZwIVQbbctw5NOACrYHlw==",
                            op.FileName, out error);

                        if (error.ErrorCode == 0)
                        {
                            Utils.ShowInfoMessage(error.Error ?? "", "Информация");
                        }
                        else
                        {
                            Utils.ShowErrorMessage(error.Error ?? "", "Ошибка");
                        }
                    }
                    else
                    {
                        _api.SetServiceLicense(licenseString, out error);
                        if (error.ErrorCode == 0)
                        {
                            Utils.ShowInfoMessage("Лицензия успешно активирована", "Информация");
                        }
                        else
                        {
                            Utils.ShowErrorMessage(error.Error ?? "", "Ошибка");
                            error.ErrorCode = 2;
                            error.Error = error.Error.ToString();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                error.ErrorCode = 3;
                error.Error = exception.Message;
            }
        }

        /// <summary>
        /// Builds the encoded activation request string for OnSetOnlineLicense; on failure it
        /// returns an empty string and reports why through error, which the caller has to check.
        /// </summary>
        public string GetLicenseRequest(int productNum, out NetworkError error)
        {
            error = new NetworkError { ErrorCode = 0, Error = "OK" };
            try
            {
                // Example: the local caption contains "конструктор", so it becomes Designer; the
                // remote caption does not, so it stays Service; productNum 6 overrides either
                // choice to DesignerScripts.
                var product = ProductIdentifier.Service;
                if (Workplace.Contains("конструктор"))
                {
                    product = ProductIdentifier.Designer;
                }
                if (productNum == 6)
                {
                    product = ProductIdentifier.DesignerScripts;
                }

                var License = new LicenseCustomer { CompanyINN = CompanyINN, CompanyName = CompanyName, Email = CompanyEmail };

                // The device id comes from this machine in local mode and from the remote host
                // otherwise, so the license is tied to the machine that will use it.
                string did = "";
                if (_isLocal)
                {
                    did = CustomLicenseModel.GetDeviceID();
                }
                else
                {

                    var host_info = _api.GetHostInfo(out error);
                    // Returns early with the host's error left in error, so the caller sees that
                    // code instead of "OK".
                    if (error.ErrorCode != 0)
                    {
                        return "";
                    }
                    did = host_info.DeviceId;
                }

                var licenseRequest = new LicenseRequest
                {
                    DeviceId = did,
                    PurchaseCode = PurchaseCode,
                    Customer = License,
                    Product = product
                };
                var jsonSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
                // Serializes with camelCase names, then base64 encodes and URL-encodes, because
                // base64 can contain '+', '/' and '=', which change meaning inside a query string.
                return System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(licenseRequest, jsonSettings).EncodeBase64());
            }
            catch (Exception exception)
            {
                error.Error = exception.Message;
                error.ErrorCode = 3;
            }

            return string.Empty;
        }

        /// <summary>
        /// Requests a license from the license server for the selected product and installs it
        /// locally or on the service; every outcome is shown in a message box.
        /// </summary>
        private void OnSetOnlineLicense()
        {
            var error = new NetworkError { Error = "OK", ErrorCode = 0 };

            try
            {
                string valueStr;
                string _error;
                valueStr = RegistersService.GetRegisterValueByName("LicenseServer", out _error);

                var jsonHeaders = new Dictionary<string, string>();
                // SelectedNleProduct is null if construction failed before it was set; the
                // resulting exception reaches the catch, which shows it as an activation error.
                var licenceRequest = GetLicenseRequest(SelectedNleProduct.ProductNum, out error);
                // The URL is built before the request error is checked, but nothing is sent when
                // that check fails.
                var httpRequest = RegistersService.GetRegisterValueByName("LicenseServer", out _error) +
                                  $"/Activation/Online?EncodedRequest={licenceRequest}";

                if (error.ErrorCode != 0)
                {
                    Utils.ShowErrorMessage("Лицензия не активирована " + error.Error, "Ошибка");
                    return;
                }

                // Sends the request with no extra headers; GlobalError carries transport or server
                // failures, and ErrorCode 0 means the body holds the license.
                var response = Networking.SendGetRequest(httpRequest, jsonHeaders);
                if (response.GlobalError.ErrorCode != 0)
                {
                    Utils.ShowErrorMessage("Лицензия не активирована " + response.GlobalError.Error, "Ошибка");
                    error.ErrorCode = 2;
                    error.Error = response.GlobalError.Error;
                    return;
                }

                if (_isLocal)
                {
                    // Checks the returned base64 license against the selected product's own Id and
                    // PublicKey, unlike the offline path, which uses fixed values.
                    LicenseService.IsLicense64Valid(
                        SelectedNleProduct.Id,
                        SelectedNleProduct.PublicKey,
                        response.Body, out error);
                    if (error.ErrorCode != 0)
                    {
                        Utils.ShowErrorMessage(error.Error ?? "", "Ошибка");
                        return;
                    }
                }
                else
                {
                    // Forwards the response body unchanged, because it is already in the base64
                    // form that SetServiceLicense receives on the offline path.
                    _api.SetServiceLicense(response.Body, out error);
                    if (error.ErrorCode != 0)
                    {
                        Utils.ShowErrorMessage(error.Error ?? "", "Ошибка");
                        error.ErrorCode = 2;
                        error.Error = error.Error.ToString();
                        return;
                    }
                }

                // Reached only when neither branch returned early, so the success message appears
                // only after the license was accepted.
                Utils.ShowInfoMessage("Лицензия успешно активирована", "Информация");
            }
            catch (Exception exception)
            {
                Utils.ShowErrorMessage("Лицензия не активирована " + exception.Message, "Ошибка");
                error.ErrorCode = 3;
                error.Error = exception.Message;
            }
        }
    }
}
