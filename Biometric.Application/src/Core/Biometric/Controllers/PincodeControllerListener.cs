/*
 * Turns pincodes reported by the injected PincodeInputGenerator into authorization events. Each
 * received pincode is matched against the employees from the entity provider, and a match becomes
 * a BiometricEventDto raised through EmployeeAuthorized, to which the constructor subscribes the
 * router's handler. SetController must run before a matching pincode arrives, because the event
 * carries that controller's entity.
 */
namespace Biometric.Application.Core.Biometric.Controllers
{
    using global::Biometric.Application.Core.DTOs;
    using global::Biometric.Application.Core.Entity;
    using global::Biometric.Application.Core.Entity.Models;
    using global::Biometric.Application.Core.Services;
    using Microsoft.Extensions.Logging;
    using System;
    using System.Linq;

    internal sealed class PincodeControllerListener : BaseControllerListener
    {
        private readonly ILogger _logger;
        private readonly IEntityProvider _entityProvider;
        private readonly PincodeInputGenerator _pincodeInputGenerator;
        private readonly BiometricEventRouter _router;
        /// <summary>
        /// Null until SetController runs; only the first controller passed is kept.
        /// </summary>
        private BaseController? _controller;

        public PincodeControllerListener(
            ILogger<PincodeControllerListener> logger,
            IEntityProvider entityProvider,
            PincodeInputGenerator pincodeInputGenerator,
            BiometricEventRouter router)
        {
            _logger = logger;
            _entityProvider = entityProvider;
            _pincodeInputGenerator = pincodeInputGenerator;
            _router = router;

            // Both subscriptions are made at construction, so the listener receives input and
            // forwards events as soon as it is created.
            _pincodeInputGenerator.PincodeRecived += OnPincodeInputRecived;
            EmployeeAuthorized += _router.EventHandler;
        }

        public override void SetController(BaseController controller)
        {
            if (_controller is not null)
            {
                return;
            }

            _controller = controller;
        }

        public void OnPincodeInputRecived(string pincode)
        {
            // The first employee whose Pincode equals the input is used, so if two employees share
            // a pincode only one of them is ever matched. An unmatched pincode is only logged and
            // raises no event.
            var employee = _entityProvider.GetEmployees().FirstOrDefault(e => e.Pincode == pincode);

            if (employee is null)
            {
                _logger.LogInformation("Inputed pincode, employee not found");
                return;
            }

            ProcessRecivedEvent(employee);
        }

        private void ProcessRecivedEvent(Employee employee)
        {
            // Reached when a pincode matches before SetController has run; the exception
            // propagates back to whatever raised PincodeRecived.
            if (_controller is null)
            {
                throw new ArgumentNullException(nameof(_controller));
            }

            // The event is stamped with local time at the moment of matching, and IsOpenAction is
            // left null.
            var biometricEvent = new BiometricEventDto()
            {
                Employee = employee,
                DateTime = DateTime.Now,
                IsOpenAction = null,
                Controller = _controller.ControllerEntity
            };

            EmployeeAuthorized?.Invoke(biometricEvent);
        }

        public override void Dispose()
        {
            _logger.LogInformation("Disposing...");
            // Detaches the router handler that the constructor attached.
            EmployeeAuthorized -= _router.EventHandler;
        }

        public override void Reconnect()
        {
            _logger.LogInformation("Reconnected");
        }
    }
}
