/*
 * Answers whether a stored controller is active by looking it up by internal id and returning what
 * the controller service reports for it. Any exception from the lookup or the check is logged and
 * turned into false. A false result therefore means either the controller is inactive or its
 * status could not be determined, and the request itself does not fail.
 */
using Biometric.Application.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;
using Microsoft.Extensions.Logging;


namespace Biometric.Application.Requests.Controllers.Request.GetControllerActiveStatus
{
    public class GetControllerActiveStatusRequestHandler : IRequestHandler<GetControllerActiveStatusRequest, bool>
    {
        private readonly ILogger<GetControllerActiveStatusRequestHandler> _logger;
        private readonly IControllerRepository _controllerRepository;
        private readonly IControllerService _controllerService;


        public GetControllerActiveStatusRequestHandler(
            ILogger<GetControllerActiveStatusRequestHandler> logger,
            IControllerRepository controllerRepository,
            IControllerService controllerService
            )
        {
            _logger = logger;
            _controllerRepository = controllerRepository;
            _controllerService = controllerService;
        }


        //----------PUBLIC METHODS----------
        public async Task<bool> Handle(GetControllerActiveStatusRequest request, CancellationToken cancellationToken)
        {
            bool status;
            try
            {
                Biometric.Core.Models.Controller controller = _controllerRepository.GetControllerByInternalId(request.ControllerInternalId);

                status = await _controllerService.IsControllerActive(controller);
            }
            catch (Exception ex)
            {
                // Failure maps to false rather than rethrowing, so callers receive a bool instead
                // of an exception.
                status = false;
                _logger.LogError(ex, "Unknown error occured:");
            }



            return status;
        }
    }
}
