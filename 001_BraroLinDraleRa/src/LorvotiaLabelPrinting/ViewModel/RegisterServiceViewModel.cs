/*
 * Registers this machine with a remote service at the host and port typed into the dialog, then
 * saves that service locally. The port starts as "5000". The caller supplies the ApiProcessor,
 * whose request target is replaced with the typed address before registering. The Close callback
 * is invoked after every registration attempt through the finally block, whatever the outcome.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.NetworkConnector;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using log4net;
using BraroLin.DraleRa.LorvotiaLabelPrinting.DataBase.Services;
using BraroLin.DraleRa.WelvaRia.Util;
using DeviceId;

namespace BraroLin.DraleRa.LorvotiaLabelPrinting.ViewModel
{
    public class RegisterServiceViewModel : DependencyObject, INotifyPropertyChanged
    {
        private readonly ILog _log;

        private Newtonsoft.Json.JsonSerializerSettings _serializerSettings;

        /// <summary>
        /// Supplied by the caller. The User and Password already stored on it are the credentials
        /// sent when registering.
        /// </summary>
        public ApiProcessor RegisterApiProcessor { get; set; }

        public Action<bool> Close
        {
            get => (Action<bool>)GetValue(CloseProperty);
            set => SetValue(CloseProperty, value);

        }
        public static readonly DependencyProperty CloseProperty =
            DependencyProperty.Register("Close", typeof(Action<bool>), typeof(RegisterServiceViewModel), new PropertyMetadata(null, null));

        public string  ServiceHost
        {
            get => (string)GetValue(ServiceHostProperty);
            set => SetValue(ServiceHostProperty, value);

        }
        public static readonly DependencyProperty ServiceHostProperty =
            DependencyProperty.Register("ServiceHost", typeof(string), typeof(RegisterServiceViewModel), new PropertyMetadata(string.Empty));

        public string ServicePort
        {
            get => (string)GetValue(ServicePortProperty);
            set => SetValue(ServicePortProperty, value);
        }

        public static readonly DependencyProperty ServicePortProperty =
            DependencyProperty.Register("ServicePort", typeof(string), typeof(RegisterServiceViewModel), new PropertyMetadata(string.Empty));


        public RegisterServiceViewModel(ApiProcessor apiProcessor)
        {
            RegisterApiProcessor = apiProcessor;
            _log = LogManager.GetLogger(this.GetType());

            _serializerSettings = new Newtonsoft.Json.JsonSerializerSettings();
            _serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            RegisterServiceCommand = new DelegateCommand(this.OnRegisterService);
            CancelRegistrationCommand = new DelegateCommand(this.OnCancelRegistration);
            ServicePort = "5000";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        
        public void OnRegisterService()
        {
            try
            {
                

                var serviceHost = ServiceHost.ToUpper().Contains("://")?ServiceHost:"HTTP://"+ ServiceHost;
                // The target must be replaced before Registration so the request goes to the typed
                // address.
                RegisterApiProcessor.Requests = new ApiProcessor.RequestsProvider(serviceHost, ServicePort);

                // The machine name identifies this client. The message out variable is reused by
                // AddService below.
                if (RegisterApiProcessor.Registration(RegisterApiProcessor.User, RegisterApiProcessor.Password, Environment.MachineName, out string message))
                {
                    Utils.ShowInfoMessage("Сервис " + serviceHost + ":" + ServicePort + " успешно зарегистрирован", "Регистрация");

                    // Runs only after a successful registration. A save failure is reported
                    // separately, and the registration is not undone.
                    if (!ApiServicesService.AddService(serviceHost, ServicePort, out message))
                        Utils.ShowErrorMessage("Ошибка сохранения сервиса: " + message, "Регистрация");

                } else
                {
                    Utils.ShowErrorMessage("Ошибка: " + message, "Регистрация");
                }

            }
            catch (Exception ex)
            {
                _log.Error("Ошибка регистрации сервиса", ex);
                Utils.ShowErrorMessage("Ошибка: " + ex.Message, "Регистрация");
                // The finally block still runs after this return, so the window closes on errors
                // too.
                return;
            }
            finally
            {
                // Close may be unset or may throw. Either way the failure is only logged, so it
                // does not mask the registration result.
                try
                {
                    Close(true);
                }
                catch(Exception ex)
                {
                    _log.Error("Ошибка при закрытии окна настроек", ex);
                }
            }
            
        }

        /// <summary>
        /// Closes the dialog without calling the service. A failure is logged and shown.
        /// </summary>
        public void OnCancelRegistration()
        {
            try
            {
                Close(true);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка ", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка");
            }
        }
         

        public void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public DelegateCommand RegisterServiceCommand { get; set; }

        public DelegateCommand CancelRegistrationCommand { get; set; }




    }
}
