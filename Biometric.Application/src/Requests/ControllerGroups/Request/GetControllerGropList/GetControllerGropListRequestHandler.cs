/*
 * Reads all controller groups from the repository and copies each into a ControllerGroupView with
 * id, name and deleted flag. Deleted groups are not filtered out. Any exception is logged and
 * swallowed, so the caller gets the views built so far, or an empty list.
 */
using Biometric.Core.Interfaces.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Biometric.Application.Requests.ControllerGroups.Request.GetControllerGropList
{
    public class GetControllerGropListRequestHandler : IRequestHandler<GetControllerGropListRequest, IReadOnlyList<ControllerGroupView>>
    {
        private readonly ILogger<GetControllerGropListRequestHandler> _logger;
        private readonly IControllerGroupRepository _controllerGroupRepository;

        public GetControllerGropListRequestHandler(
            ILogger<GetControllerGropListRequestHandler> logger,
            IControllerGroupRepository controllerGroupRepository)
        {
            _logger = logger;
            _controllerGroupRepository = controllerGroupRepository;
        }

        /// <summary>
        /// Runs synchronously despite being async, since nothing is awaited.
        /// </summary>
        public async Task<IReadOnlyList<ControllerGroupView>> Handle(GetControllerGropListRequest request, CancellationToken cancellationToken)
        {
            var result = new List<ControllerGroupView>();

            try
            {
                var controllerGroups = _controllerGroupRepository.GetControllerGroups();

                foreach (var group in controllerGroups)
                {
                    var view = new ControllerGroupView()
                    {
                        Id = group.Id,
                        Name = group.Name,
                        IsDeleted = group.IsDeleted
                    };

                    result.Add(view);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unknown error occured:");
            }

            return result.AsReadOnly();
        }
    }
}
