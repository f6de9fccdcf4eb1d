using System.Windows.Input;
using Biometric.Application.Interfaces;
using Biometric.Application.Requests.Controllers.Request;
using Biometric.Application.UI.Model;
using Biometric.Application.UI.Model.Attendances;
using Biometric.Application.UI.Model.Employees;
using Biometric.Application.UI.Model.Information;
using Biometric.Application.UI.ViewModel.Login;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Core.Models;
using Biometric.UI.Common;
using Biometric.UI.Common.ViewModel;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Application.UI.ViewModel
{
    /// <summary>
    /// The main window: the icon, the login, the terminal group selection or the main screens, and a
    /// screen opened over them. Logged out, the window opens on the login; after the first login it
    /// goes on to the terminal group selection.
    /// </summary>
    public sealed class MainWindowViewModel : ViewModelBase, IApplicationStateManager
    {
        private readonly IServiceProvider _services;
        private readonly ISettingsProvider _settingsProvider;
        private ApplicationState _state;
        private object? _currentView;
        private IReadOnlyList<object> _screens = [];
        private bool _isAccessRequested;

        public MainWindowModel Model { get; }

        public ApplicationState State
        {
            get => _state;
            private set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// The login, the terminal group selection or a screen opened over the main screens; null on
        /// the icon and on the main screens. The screen left is disposed.
        /// </summary>
        public object? CurrentView
        {
            get => _currentView;
            private set
            {
                (_currentView as IDisposable)?.Dispose();
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }

        /// <summary>
        /// The main screens, created anew each time the window enters the main state.
        /// </summary>
        public IReadOnlyList<object> Screens
        {
            get => _screens;
            private set
            {
                foreach (var screen in _screens.OfType<IDisposable>())
                    screen.Dispose();
                _screens = value;
                OnPropertyChanged(nameof(Screens));
            }
        }

        /// <summary>
        /// True while an operation waits for the scan of an employee allowed to do it: the window shows
        /// the prompt over the screens until the scan answers or the prompt's Back cancels the request.
        /// </summary>
        public bool IsAccessRequested
        {
            get => _isAccessRequested;
            private set
            {
                _isAccessRequested = value;
                OnPropertyChanged(nameof(IsAccessRequested));
            }
        }

        public ICommand ShowIconViewCommand { get; }
        public ICommand OpenCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand ShowEmployeeCardCommand { get; }
        public ICommand ShowFaceRegistrationCommand { get; }
        public ICommand ShowAttendanceEditCommand { get; }
        public ICommand ShowFingerprintRegistrationCommand { get; }
        public ICommand ShowControllerItemCreationCommand { get; }
        public ICommand ShowControllerCreationCommand { get; }
        public ICommand EditControllerCommand { get; }
        public ICommand CancelAccessRequestCommand { get; }

        public MainWindowViewModel(IServiceProvider services, ISettingsProvider settingsProvider, MainWindowModel model, IInternalAuthService authService)
        {
            ServiceProvider.Current = services;
            _services = services;
            _settingsProvider = settingsProvider;
            Model = model;
            ShowIconViewCommand = new AsyncRelayCommand<object>(_ => ChangeState(ApplicationState.Icon));
            OpenCommand = new AsyncRelayCommand<object>(_ => Open());
            BackCommand = new RelayCommand(_ => CurrentView = null);
            ShowEmployeeCardCommand = new RelayCommand(employee =>
            {
                var card = Create<EmployeeCardModel>();
                card.SetEmployee((Employee)employee);
                CurrentView = card;
            });
            ShowFaceRegistrationCommand = new RelayCommand(employee => CurrentView = new FaceRegistrationModel((Employee)employee));
            ShowAttendanceEditCommand = new RelayCommand(attendance =>
            {
                var edit = Create<AttendanceItemEditModel>();
                edit.SetAtendance((Attendance)attendance);
                CurrentView = edit;
            });
            ShowFingerprintRegistrationCommand = new RelayCommand(employee =>
            {
                var registration = new FingerprintRegistrationModel((Employee)employee);
                registration.TryInitialize();
                CurrentView = registration;
            });
            ShowControllerItemCreationCommand = new RelayCommand(_ => CurrentView = new ControllerItemCreationModel());
            ShowControllerCreationCommand = new RelayCommand(choice => CurrentView = CreateControllerScreen((ControllerItemCreationModel)choice));
            EditControllerCommand = new RelayCommand(controller => CurrentView = EditControllerScreen(ControllerView.From((Controller)controller)));
            CancelAccessRequestCommand = new RelayCommand(_ =>
            {
                authService.CancelAllAccessRequests();
                IsAccessRequested = false;
            });
            authService.AccessRequsted += _ => IsAccessRequested = true;
            authService.AccessEvent += _ => IsAccessRequested = false;
            _settingsProvider.SettingUpdatedNotification += OnSettingUpdated;
            Open();
        }

        public Task ChangeState(ApplicationState state)
        {
            State = state;
            Width = state == ApplicationState.Icon ? 64 : 800;
            Height = state == ApplicationState.Icon ? 64 : 600;
            CurrentView = state switch
            {
                ApplicationState.NotLogedInYet => Create<LoginViewModel>(),
                ApplicationState.LoginCompleted => Create<TerminalGroupSelectionViewModel>(),
                _ => null
            };
            Screens = state >= ApplicationState.TerminalGroupSelected
                ? [Create<AttendancesModel>(), Create<EmployeesModel>(), Create<ControllersModel>(), Create<NotificationsModel>(), Create<SettingsViewModel>(), Create<InformationModel>()]
                : [];
            return Task.CompletedTask;
        }

        /// <summary>
        /// From the icon: the login when logged out, the terminal group selection when no group is
        /// chosen yet, else the main screens.
        /// </summary>
        private Task Open() => ChangeState(!Model.IsLoggedIn ? ApplicationState.NotLogedInYet
            : _settingsProvider.CurrnetTerminalGroupId is null ? ApplicationState.LoginCompleted
            : ApplicationState.MainWindow);

        // The first login downloads the data and registers the terminal: the terminal group
        // selection opens once the terminal is registered, so it refreshes after the download.
        private void OnSettingUpdated(SettingName name)
        {
            if (name == SettingName.CurrentTerminalId && State == ApplicationState.NotLogedInYet && Model.IsLoggedIn)
                ChangeState(ApplicationState.LoginCompleted);
        }

        /// <summary>
        /// The creation screen of the model chosen, with the title given.
        /// </summary>
        private object? CreateControllerScreen(ControllerItemCreationModel choice)
        {
            switch (choice.ControllerModel)
            {
                case ControllerModelEnum.ZK:
                    var zk = Create<ZKControllerCreationViewModel>();
                    zk.ControllerTitle = choice.ControllerTitle;
                    return zk;
                case ControllerModelEnum.HikVision:
                    var hikvision = Create<HikvisionControllerCreationModel>();
                    hikvision.ControllerTitle = choice.ControllerTitle;
                    return hikvision;
                case ControllerModelEnum.IronLogic:
                    var ironLogic = Create<IronlogicControllerCreationViewModel>();
                    ironLogic.ControllerTitle = choice.ControllerTitle;
                    return ironLogic;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The edit screen of the controller's model, filled from the controller.
        /// </summary>
        private object? EditControllerScreen(ControllerView controller)
        {
            switch (controller.ControllerModel)
            {
                case ControllerModelEnum.ZK:
                    var zk = Create<ZKControllerEditViewModel>();
                    zk.SetController(controller);
                    return zk;
                case ControllerModelEnum.HikVision:
                    var hikvision = Create<HikvisionControllerEditViewModel>();
                    hikvision.SetController(controller);
                    return hikvision;
                case ControllerModelEnum.IronLogic:
                    var ironLogic = Create<IronlogicControllerEditViewModel>();
                    ironLogic.SetController(controller);
                    return ironLogic;
                default:
                    return null;
            }
        }

        private T Create<T>() where T : notnull => ActivatorUtilities.GetServiceOrCreateInstance<T>(_services);
    }
}
