/*
 * Gives XAML bindings one place to get view models. It registers the data, logging, dialog and
 * navigation services and the main screen view models in MVVM Light's SimpleIoc, and points the
 * common ServiceLocator at that container. Properties backed by registered types return the
 * container's shared instance on every read. AddUser and HandTemplateComparison build a new
 * instance on each read from the registered services. Cleanup broadcasts a CleanUp message for
 * listeners to release state.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using Galderex.Devices.RSI.Devices;
using Galderex.Devices.Common;
using Galderex.Common.Services;
using Galderex.Devices.Protector;

namespace HandPunchAdmin.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            //!Activate Protector!
            Crypto crypto = new Crypto();
            MXSourceProtector.Activate(crypto.EncryptString(@"PROTECTOR_KEY_PLACEHOLDER"));
            // Every ServiceLocator.Current call in this class resolves through SimpleIoc.Default,
            // so types must be registered there before they are requested.
            ServiceLocator.SetLocatorProvider(() => { return SimpleIoc.Default; }); //Unit Test

            SimpleIoc.Default.Register<HandPunchAdmin.Services.IDeviceDataService, HandPunchAdmin.Services.DeviceDataService>();
            SimpleIoc.Default.Unregister<NLog.ILogger>(); //Uneeded if unit test is not used
            // Each time the logger is resolved, the factory asks NLog for a logger instead of
            // using a single fixed instance.
            SimpleIoc.Default.Register<NLog.ILogger>(() => {return NLog.LogManager.GetCurrentClassLogger();});
            SimpleIoc.Default.Register<RSIDevice>();
            SimpleIoc.Default.Register<Galderex.Common.Services.IDialogService, HandPunchAdmin.Services.WpfDialogService>();
            SimpleIoc.Default.Register<HandPunchAdmin.Services.INavigationService, HandPunchAdmin.Services.NavigationService>();
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<DeviceConnectionViewModel>();
            SimpleIoc.Default.Register<DeviceInfoViewModel>();
            SimpleIoc.Default.Register<DeviceUsersViewModel>();
            
            SimpleIoc.Default.Register<DeviceDateTimeViewModel>();

            // Captures the dispatcher of the thread that creates the locator, so later calls
            // through DispatcherHelper can reach the UI thread.
            DispatcherHelper.Initialize();
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                // SimpleIoc creates the instance on first request and returns that same instance
                // afterwards, so every binding to Main shares one view model.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        /// <summary>
        /// Gets the DeviceConnection property.
        /// </summary>
        public DeviceConnectionViewModel DeviceConnection
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DeviceConnectionViewModel>();
            }
        }

        public DeviceInfoViewModel DeviceInfo
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DeviceInfoViewModel>();
            }
        }

        public DeviceUsersViewModel DeviceUsers
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DeviceUsersViewModel>();
            }
        }

        public DeviceDateTimeViewModel DeviceDateTime
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DeviceDateTimeViewModel>();
            }
        }

        /// <summary>
        /// Gets the AddUser property.
        /// </summary>
        public AddUserViewModel AddUser
        {
            get
            {
                // A fresh view model on every read gives each opened form a clean user record and
                // its own UsedIds subscription; each instance unregisters itself when closed
                // through its commands.
                var addUser = 
                    new AddUserViewModel(ServiceLocator.Current.GetInstance<HandPunchAdmin.Services.IDeviceDataService>(), ServiceLocator.Current.GetInstance<NLog.ILogger>(),
                            ServiceLocator.Current.GetInstance<Galderex.Common.Services.IDialogService>(), ServiceLocator.Current.GetInstance<HandPunchAdmin.Services.INavigationService>());
                return addUser;
            }
        }

        /// <summary>
        /// Gets the HandTemplateComparison property.
        /// </summary>
        public HandTemplateComparisonViewModel HandTemplateComparison
        {
            get
            {
                // Built fresh on each read, from the same four services as AddUser.
                var viewModel =
                    new HandTemplateComparisonViewModel(ServiceLocator.Current.GetInstance<HandPunchAdmin.Services.IDeviceDataService>(), ServiceLocator.Current.GetInstance<NLog.ILogger>(),
                            ServiceLocator.Current.GetInstance<Galderex.Common.Services.IDialogService>(), ServiceLocator.Current.GetInstance<HandPunchAdmin.Services.INavigationService>());
                return viewModel;
            }
        }

        public static void Cleanup()
        {
            // Sends an empty string on the CleanUp token; only the token matters, and the string
            // carries no data.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<String>("", HandPunchAdmin.DTO.Tokens.CleanUp);
        }
    }
}
