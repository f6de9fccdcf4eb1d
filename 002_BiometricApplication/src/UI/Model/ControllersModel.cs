using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Services;
using System.Linq;

namespace Biometric.Application.UI.Model
{
    public sealed class ControllersModel
    {
        private readonly IEntityProvider _entityProvider;
        private readonly ControllerManagmentService _controllerManager;
        /// <summary>
        /// Recomputed from the provider on every read; controllers whose model is Unknown are never
        /// listed.
        /// </summary>
        public IEnumerable<Controller> Controllers => _entityProvider.GetControllers().Where(c => c.ControllerModel != ControllerModelEnum.Unknown);
        public Action<Controller, EntityChangedEventType>? ControllerChanged { get; set; }

        public ControllersModel(IEntityProvider entityProvider, ControllerManagmentService controllerManager)
        {
            _entityProvider = entityProvider;
            _entityProvider.EntityChanged += OnEntityCreatedOrDeleted;
            _controllerManager = controllerManager;
        }

        /// <summary>
        /// Receives every entity change; only objects whose exact type is Controller are forwarded,
        /// so other types, including derived ones, are dropped.
        /// </summary>
        private void OnEntityCreatedOrDeleted(IEntity entity, EntityChangedEventType eventType)
        {
            if (entity.GetType() != typeof(Controller))
                return;
            ControllerChanged?.Invoke((Controller)entity, eventType);
        }
                

        internal async Task StartSynchronization()
        {
            // Yielding first hands control back to the caller before synchronization starts.
            await Task.Yield();
            await _controllerManager.TrySynchronize(true);
        }
    }
}
