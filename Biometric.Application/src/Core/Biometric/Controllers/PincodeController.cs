/*
 * Wraps a pincode-model controller entity. Initialize checks the model, copies the entity and its
 * Id, marks itself initialized and then registers itself with the listener received in the
 * constructor. TrySynchronize reports success on every call, and Dispose only logs.
 */
namespace Biometric.Application.Core.Biometric.Controllers
{
    using global::Biometric.Application.Core.Entity.Models;
    using global::Biometric.Application.Core.Exceptions;
    using Microsoft.Extensions.Logging;
    using System.Threading.Tasks;

    internal sealed class PincodeController : BaseController
    {
        private readonly ILogger _logger;
        public override Controller ControllerEntity { get; protected set; }
        public override int Id { get; protected set; }

        public override BaseControllerListener Listener { get; set; }

        public override bool IsInitialized { get; protected set; }

        public PincodeController(
            ILogger<PincodeController> logger,
            PincodeControllerListener listener)
        {
            _logger = logger;
            Listener = listener;

            IsInitialized = false;
        }

        public override void Initialize(Controller controller)
        {
            // Repeat calls are ignored, so the first controller passed in stays bound and the
            // listener is handed this instance only once.
            if (IsInitialized)
            {
                return;
            }

            // Any other model is rejected before any state changes, so a failed call leaves
            // IsInitialized false and ControllerEntity unset.
            if (controller.ControllerModel != ControllerModelEnum.Pincode)
            {
                throw new BiometricException("Wrong controller model!");
            }

            ControllerEntity = controller;
            Id = controller.Id;

            IsInitialized = true;

            // Runs after ControllerEntity is assigned, so the listener can read it when it builds
            // events.
            Listener.SetController(this);
        }

        public override Task<bool> TrySynchronize()
        {
            _logger.LogTrace("Synchronization completed");
            return Task.FromResult(true);
        }

        public override void Dispose()
        {
            _logger.LogTrace("Disposing...");
        }
    }
}
