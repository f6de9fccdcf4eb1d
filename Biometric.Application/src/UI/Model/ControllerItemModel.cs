/*
 * Wraps one Controller as a bindable list item that shows its enabled and active status and offers
 * start, stop, synchronize and delete commands, each sent through MediatR with the controller's
 * internal Id. The constructor pulls its dependencies from the static ServiceProvider and
 * subscribes to a change notificator. When the notificator reports a change for the same internal
 * Id, the item raises a change for IsActive and reloads the controller from the repository, so
 * bindings refresh. IsActive is never stored and is computed on each read by the controller
 * service.
 */
using Biometric.Application.Interfaces;
using Biometric.Application.Requests.Controllers.Command.DeleteController;
using Biometric.Application.Requests.Controllers.Command.StartController;
using Biometric.Application.Requests.Controllers.Command.StopController;
using Biometric.Application.Requests.Controllers.Command.SynchronizeController;
using Biometric.Application.Requests.Controllers.Request;
using Biometric.Application.UI.Notificators;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.UI.Common;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Biometric.Application.UI.Model
{
    public sealed class ControllerItemModel : INotifyPropertyChanged
    {
        private Task _task;
        private Controller _controler;
        private readonly ILogger<ControllerItemModel> _logger;
        private readonly IControllerService _controllerService;
        private readonly IControllerRepository _controllerRepository;
        private readonly IMediator _mediator;
        private readonly IControllerChangedNotificator _notificator;

        /// <summary>
        /// The setter is private and raises PropertyChanged for "Controller", so only the
        /// status-change handler swaps the instance.
        /// </summary>
        public Controller Controller
        {
            get => _controler;
            private set
            {
                _controler = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads and writes go straight to whichever Controller instance is currently held, so
        /// after a reload this reflects the stored value.
        /// </summary>
        public bool IsEnabled
        {
            get => _controler.IsEnabled;
            set
            {
                // This changes only the in-memory controller; the commands persist it.
                _controler.IsEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsActive
        {
            // Each binding read blocks the calling thread until the service's asynchronous check
            // completes.
            get => _controllerService.IsControllerActive(_controler).GetAwaiter().GetResult();
            // The assigned value is discarded, because the getter always asks the controller
            // service. Assigning anything only raises PropertyChanged so bindings re-read the live
            // status.
            set => OnPropertyChanged();
        }

        /// <summary>
        /// The controller must not be null, because IsEnabled, IsActive and every command
        /// dereference it. Subscribing here makes the notificator keep a reference to this item.
        /// </summary>
        public ControllerItemModel(Controller controller)
        {
            _controler = controller;
            _logger = ServiceProvider.GetService<ILogger<ControllerItemModel>>();
            _controllerService = ServiceProvider.GetService<IControllerService>();
            _controllerRepository = ServiceProvider.GetService<IControllerRepository>();
            _mediator = ServiceProvider.GetService<IMediator>();
            _notificator = ServiceProvider.GetService<IControllerChangedNotificator>();
            _notificator.ControllerChanged += OnControllerStatusChanged;
        }

        #region Commands

        /// <summary>
        /// Each property read builds a new command object, and the command parameter is ignored.
        /// </summary>
        public ICommand StartCommand => new AsyncRelayCommand<object>(_ => StartController());
        public ICommand StopCommand => new AsyncRelayCommand<object>(_ => StopController());
        public ICommand SynchronizeCommand => new AsyncRelayCommand<object>(_ => SynchronizeController());
        public ICommand DeleteCommand => new AsyncRelayCommand<object>(_ => DeleteController());

        public async Task StartController()
        {
            // Setting the flag first raises PropertyChanged, so the UI shows the new state before
            // the command completes.
            IsEnabled = true;
            // The start command starts the controller, then synchronises it.
            await _mediator.Send(new StartControllerCommand { ControllerInternalId = _controler.InternalId });
        }

        /// <summary>
        /// Unlike delete and synchronize, start and stop have no catch, so their exceptions reach
        /// the relay command.
        /// </summary>
        internal async Task StopController()
        {
            IsEnabled = false;
            await _mediator.Send(new StopControllerCommand { ControllerInternalId = _controler.InternalId });
        }

        internal async Task DeleteController()
        {
            try
            {
                // The delete command stops the controller, deletes it on the server, then locally.
                // Exceptions are logged, not rethrown.
                await _mediator.Send(new DeleteControllerCommand { ControllerInternalId = _controler.InternalId });
                // The log uses ExternalId, while the command is keyed by InternalId.
                _logger.LogInformation($"Controller with id {_controler.ExternalId} was deleted");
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
                await _mediator.Send(new SynchronizeControllerCommand { ControllerInternalId = _controler.InternalId });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occured on manual controller synchronization: ");
            }
        }

        #endregion Commands

        /// <summary>
        /// eventType is not inspected, so every kind of change for this Id leads to the same
        /// refresh.
        /// </summary>
        private void OnControllerStatusChanged(ControllerView controller, ModelChangedEventType eventType)
        {
            // The commands announce changes of every controller, so only those of this entry's
            // Id are handled.
            if (_controler.InternalId != controller.InternalId)
                return;

            // Only the notification matters here, so bindings re-query the controller service for
            // the live status.
            IsActive = true;
            // This replaces the held instance, so later commands act on the stored controller.
            Controller = _controllerRepository.GetControllerByInternalId(controller.InternalId);
        }

        #region Member Changed Notification

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills prop with the caller's name, for example "IsEnabled" when called
        /// from that setter, so callers pass nothing.
        /// </summary>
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
