/*
 * Drives the login screen. It exposes bindable login, password, status, result and message
 * properties that raise change notifications. It also offers two commands: one sends a login
 * command through the mediator and turns the returned status into a localized message, and the
 * other hides the window by delegating to the main window view model.
 */
using Biometric.Application.Requests.Login.Command.Login;
using Biometric.UI.Common;
using Biometric.UI.Common.ViewModel;
using Biometric.UI.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows.Input;
using MediatR;

namespace Biometric.Application.UI.ViewModel
{
    public sealed class LoginViewModel : ViewModelBase
    {
        private CommandStatus _status;
        private string _login;
        private string _password;
        private string? _message;
        private bool? _isSuccessful;

        private readonly IMediator _mediator;
        private readonly ILocalizationProvider _localizationProvider;
        private readonly IServiceProvider _serviceProvider;


        public ICommand LoginCommand { get; set; }
        public ICommand MinimizeView { get; }

        public string Login
        {
            get => _login;
            set
            {
                _login = value;
                OnPropertyChanged(nameof(Login));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public CommandStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public bool? IsSuccessful
        {
            get => _isSuccessful;
            set
            {
                _isSuccessful = value;
                OnPropertyChanged(nameof(IsSuccessful));
            }
        }

        public string? Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public LoginViewModel(
            IMediator mediator,
            ILocalizationProvider localizationProvider,
            IServiceProvider serviceProvider)
        {
            _mediator = mediator;
            _localizationProvider = localizationProvider;
            _serviceProvider = serviceProvider;

            // Sets the view's size to 400 by 400.
            Height = 400;
            Width = 400;

            MinimizeView = new RelayCommand(ExecuteMinimizeViewCommand);
            LoginCommand = new RelayCommand(ExecuteLoginCommand);
            // Starts as Stopped, so the screen shows no login in progress.
            Status = CommandStatus.Stopped;
        }

        /// <summary>
        /// The main window view model is resolved from the service provider at call time rather
        /// than injected.
        /// </summary>
        private void ExecuteMinimizeViewCommand(object obj) => _serviceProvider.GetRequiredService<MainWindowViewModel>().ShowIconViewCommand.Execute(obj);

        /// <summary>
        /// Runs as an async void command handler, so the screen stays responsive while the mediator
        /// processes the login, and the properties update when it completes.
        /// </summary>
        private async void ExecuteLoginCommand(object obj)
        {
            // Running marks a login in progress until the result comes back.
            Status = CommandStatus.Running;
            LoginCommand loginCommand = new()
            {
                Login = Login,
                Password = Password
            };
            LoginCommandResult result = await _mediator.Send(loginCommand);
            // Each status maps to a localization resource key, and any status not listed falls
            // back to the unknown error text. For example, WrongLoginOrPassword shows the
            // WrongLoginOrPasswordText resource.
            string message = result.Status switch
            {
                LoginStatusCode.Succsess => _localizationProvider.GetResourceByName("SuccsessfulLoginText"),
                LoginStatusCode.WrongLogin => _localizationProvider.GetResourceByName("EmptyLoginText"),
                LoginStatusCode.WrongPassword => _localizationProvider.GetResourceByName("EmptyPasswordText"),
                LoginStatusCode.WrongLoginOrPassword => _localizationProvider.GetResourceByName("WrongLoginOrPasswordText"),
                LoginStatusCode.SettingsNotFound => _localizationProvider.GetResourceByName("SettingsNotFoundText"),
                LoginStatusCode.UnknownError => _localizationProvider.GetResourceByName("UnknownErrorText"),
                LoginStatusCode.ConnectionError => _localizationProvider.GetResourceByName("ConnectionErrorText"),
                _ => _localizationProvider.GetResourceByName("UnknownErrorText")
            };
            // Status returns to Stopped before IsSuccessful and Message are set, so bindings see
            // the run finish first and then the result.
            Status = CommandStatus.Stopped;
            IsSuccessful = result.IsSuccessful;
            Message = message;
        }
    }
}
