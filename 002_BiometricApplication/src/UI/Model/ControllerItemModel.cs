using Biometric.Application.Core.DTOs;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Services;
using Biometric.ApiClient;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Biometric.Application.Core.Entity;

namespace Biometric.Application.UI.Model
{
    public sealed class ControllerItemModel : INotifyPropertyChanged
    {
        private Task _task;
        private Controller _controler;
        private readonly ILogger<ControllerItemModel> _logger;
        private readonly ControllerManagmentService _controllerManagmentService;
        private readonly IEntityProvider _entityProvider;
        private readonly IClient _apiClient;

        public Controller Controller
        {
            get => _controler;
            private set
            {
                _controler = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get => _controler.IsEnabled;
            set
            {
                // This changes only the in-memory controller; callers persist it through the
                // entity provider.
                _controler.IsEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsActive
        {
            get => _controllerManagmentService.IsControllerActive(_controler);
            // The assigned value is discarded, because the getter always asks the management
            // service. Assigning anything only raises PropertyChanged so bindings re-read the live
            // status.
            set => OnPropertyChanged();
        }

        public ControllerItemModel(Controller controller)
        {
            _controler = controller;
            _logger = ServiceProvider.GetService<ILogger<ControllerItemModel>>();
            _controllerManagmentService = ServiceProvider.GetService<ControllerManagmentService>();
            _entityProvider = ServiceProvider.GetService<IEntityProvider>();
            _apiClient = ServiceProvider.GetService<IClient>();
            _controllerManagmentService.ControllerActivityStatusChanged += OnControllerStatusChanged;
        }

        #region Commands

        public async Task StartController()
        {
            IsEnabled = true;
            // The enabled state is saved before starting, so it persists even if starting or
            // synchronizing throws. Exceptions here reach the caller.
            _entityProvider.AddOrUpdate(_controler);
            await _controllerManagmentService.StartController(_controler);
            await _controllerManagmentService.TrySynchronizeController(_controler);
        }

        internal async Task StopController()
        {
            IsEnabled = false;
            _entityProvider.AddOrUpdate(_controler);
            await _controllerManagmentService.StopController(_controler);
        }

        internal async Task DeleteController()
        {
            try
            {
                // The controller is stopped and saved as disabled before the server call. If the
                // server returns false, it stays stored locally but disabled. Exceptions are
                // logged, not rethrown.
                await StopController();
                var result = await _apiClient.DeleteController(_controler.Id);
                if (result)
                {
                    _logger.LogInformation($"Controller with id {_controler.Id} was deleted or not found on server");
                    _entityProvider.Remove(_controler);
                    _logger.LogInformation($"Controller with id {_controler.Id} was deleted locally");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occured on manual controller delete");
            }
        }

        internal async Task SynchronizeController()
        {
            try
            {
                await _controllerManagmentService.TrySynchronizeController(_controler);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occured on manual controller synchronization: ");
            }
        }

        #endregion Commands

        private void OnControllerStatusChanged(ControllerActivityStatusDto dto)
        {
            // The service raises this event for every controller, so only events for this entry's
            // Id are handled.
            if (_controler.Id != dto.Controller.Id)
                return;

            IsActive = dto.IsActive;
            // This replaces the held instance, so later commands act on the controller object from
            // the event.
            Controller = dto.Controller;
        }

        #region Member Changed Notification

        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        #endregion Member Changed Notification
    }
}
