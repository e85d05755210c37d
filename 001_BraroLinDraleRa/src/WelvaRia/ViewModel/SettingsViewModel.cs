/*
 * A WPF settings dialog's view model: it loads the license server and company details through
 * RegistersService, exposes them as bindable dependency properties and saves them back when its
 * save command runs. The constructor reads both stored values. The cancel command only closes the
 * dialog. The save command writes both values and then calls the Close callback, which the view
 * supplies.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Model;
using BraroLin.DraleRa.LorvotiaLabelPrinting.Util;
using BraroLin.DraleRa.WelvaRia.Util;
using System;
using System.Windows;

namespace BraroLin.DraleRa.WelvaRia.ViewModel
{
    class SettingsViewModel : DependencyObject
    {
        /// <summary>
        /// Each string property's metadata default is an empty string, so a binding reads "" rather
        /// than null before the constructor assigns a value.
        /// </summary>
        public static readonly DependencyProperty LicenseServerProperty = DependencyProperty.Register("LicenseServer", typeof(string), typeof(SettingsViewModel), new PropertyMetadata(string.Empty));
        public string LicenseServer
        {
            get { return (string)GetValue(LicenseServerProperty); }
            set { SetValue(LicenseServerProperty, value); }
        }

        public static readonly DependencyProperty CompanyNameProperty = DependencyProperty.Register("CompanyName", typeof(string), typeof(SettingsViewModel), new PropertyMetadata(string.Empty));
        public string CompanyName
        {
            get { return (string)GetValue(CompanyNameProperty); }
            set { SetValue(CompanyNameProperty, value); }
        }

        public static readonly DependencyProperty CompanyINNProperty = DependencyProperty.Register("CompanyINN", typeof(string), typeof(SettingsViewModel), new PropertyMetadata(string.Empty));
        public string CompanyINN
        {
            get { return (string)GetValue(CompanyINNProperty); }
            set { SetValue(CompanyINNProperty, value); }
        }

        public static readonly DependencyProperty CompanyEmailProperty = DependencyProperty.Register("CompanyEmail", typeof(string), typeof(SettingsViewModel), new PropertyMetadata(string.Empty));
        public string CompanyEmail
        {
            get { return (string)GetValue(CompanyEmailProperty); }
            set { SetValue(CompanyEmailProperty, value); }
        }

        /// <summary>
        /// Both commands call this with true. It must be assigned from outside before either
        /// command runs.
        /// </summary>
        public static readonly DependencyProperty CloseProperty = DependencyProperty.Register("Close", typeof(Action<bool>), typeof(SettingsViewModel), new PropertyMetadata(null));
        public Action<bool> Close
        {
            get { return (Action<bool>)GetValue(CloseProperty); }
            set { SetValue(CloseProperty, value); }
        }

        public DelegateCommand SetSettingsCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }

        /// <summary>
        /// Any exception here is swallowed, so whatever was assigned before the failure stays and
        /// the dialog still opens.
        /// </summary>
        public SettingsViewModel()
        {
            try
            {
                string errorText;
                LicenseServer = RegistersService.GetRegisterValueByName("LicenseServer", out errorText);
                // These reset the company fields to "" before the stored value is read. The fields
                // stay blank when nothing is stored or when decoding or parsing throws.
                CompanyINN = "";
                CompanyName = "";
                CompanyEmail = "";

                // The commands are created before the CompanyInfo read, so a failure in that read
                // still leaves working buttons.
                SetSettingsCommand = new DelegateCommand(OnSetSettings);
                CancelCommand = new DelegateCommand(OnCancel);

                string companyInfoString = RegistersService.GetRegisterValueByName("CompanyInfo", out errorText);
                // Only a null result skips parsing; errorText is never checked.
                if (companyInfoString != null)
                {
                    // The stored value is Base64 text wrapping JSON. It is decoded first and then
                    // parsed. Property names must match what OnSetSettings writes, and both sides
                    // use the default serializer.
                    LicenseCustomer companyInfo = JsonConvert.DeserializeObject<LicenseCustomer>(companyInfoString.DecodeBase64());
                    CompanyINN = companyInfo.CompanyINN;
                    CompanyName = companyInfo.CompanyName;
                    CompanyEmail = companyInfo.Email;
                }
            }
            catch (Exception ex)
            {
            }
        }

        void OnCancel()
        {
            try
            {
                Close(true);
            }
            catch (Exception ex)
            {
            }
        }

        void OnSetSettings()
        {
            try
            {
                string errorText;
                // The writes run in order. If the CompanyInfo write throws, the LicenseServer
                // value is already saved.
                RegistersService.SetRegisterValueByName("LicenseServer", LicenseServer, out errorText);

                // This mirrors the constructor in reverse order: serialize to JSON, then
                // Base64-encode. CompanyEmail is stored under the Email member.
                string companyInfo = JsonConvert.SerializeObject(new LicenseCustomer { CompanyINN = CompanyINN, CompanyName = CompanyName, Email = CompanyEmail }).EncodeBase64();
                RegistersService.SetRegisterValueByName("CompanyInfo", companyInfo, out errorText);

                // Reached only after both writes return. If either throws, the dialog stays open
                // and says why.
                Close(true);
            }
            catch (Exception ex)
            {
                // The message is the fixed prefix followed by the exception's text.
                Utils.ShowErrorMessage("Ошибка сохранения настроек: " + ex.Message, "Ошибка");
            }
        }
    }
}
