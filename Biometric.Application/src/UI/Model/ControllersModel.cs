/*
 * Lists the stored controllers for a view, leaving out Pincode keypads and deleted ones, and
 * offers a command that sends the synchronize-all request through the mediator. The constructor
 * subscribes to the shared change notificator, which then holds a reference to this model until
 * Dispose unsubscribes. On each change, the notificator's view object is swapped for the stored
 * entity, which goes to ControllerChanged, and then a Controllers change is raised so bindings
 * re-read the list.
 */
using Biometric.Application.Requests.Controllers.Command.SynchronizeAllControllers;
using Biometric.Application.Requests.Controllers.Request;
using Biometric.Application.UI.Notificators;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.UI.Common;
using MediatR;
using System.Linq;
using System.Windows.Input;

namespace Biometric.Application.UI.Model
{
    public sealed class ControllersModel : PropertyChangedNotificator, IDisposable
    {
        private readonly IControllerRepository _controllerRepository;
        private readonly IMediator _mediator;
        private readonly IControllerChangedNotificator _notificator;
        /// <summary>
        /// Recomputed from the store on every read; the Pincode keypad and deleted controllers are
        /// never listed.
        /// </summary>
        public IEnumerable<Controller> Controllers => _controllerRepository.GetAllControllers().Where(c => c.ControllerModel != ControllerModelEnum.Pincode && !c.IsDeleted);
        public Action<Controller, ModelChangedEventType>? ControllerChanged { get; set; }
        /// <summary>
        /// Each read of this property builds a new command object.
        /// </summary>
        public ICommand SynchronizeCommand => new AsyncRelayCommand<object>(_ => StartSynchronization());

        public ControllersModel(IControllerRepository controllerRepository, IMediator mediator, IControllerChangedNotificator notificator)
        {
            _controllerRepository = controllerRepository;
            _mediator = mediator;
            _notificator = notificator;
            _notificator.ControllerChanged += OnControllerChanged;
        }

        /// <summary>
        /// Receives every change the controller commands announce and refreshes the list.
        /// </summary>
        private void OnControllerChanged(ControllerView controller, ModelChangedEventType eventType)
        {
            // The notificator supplies a view, so the repository entity with the same InternalId
            // is fetched before the callback runs.
            ControllerChanged?.Invoke(_controllerRepository.GetControllerByInternalId(controller.InternalId), eventType);
            OnPropertyChanged(nameof(Controllers));
        }

        internal async Task StartSynchronization()
        {
            // Yielding first hands control back to the caller before synchronization starts.
            await Task.Yield();
            // Whatever Send returns is awaited and then dropped.
            await _mediator.Send(new SynchronizeAllControllersCommand());
        }

        public void Dispose() => _notificator.ControllerChanged -= OnControllerChanged;
    }
}
