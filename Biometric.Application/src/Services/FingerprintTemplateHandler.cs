using Biometric.Application.Notifications;
using Biometric.Core.Interfaces;
using Biometric.Core.Models;
using MediatR;

namespace Biometric.Application.Services;

/// <summary>
/// Keeps the template a sensor took in registration mode for the registration of the employee's finger,
/// and announces it to the registration screen.
/// </summary>
public sealed class FingerprintTemplateHandler : IFingerprintTemplateHandler
{
    private readonly IMediator _mediator;

    public FingerprintTemplateHandler(IMediator mediator) => _mediator = mediator;

    public FingerprintTemplate? LastTemplate { get; private set; }

    public void Handle(FingerprintTemplate template)
    {
        LastTemplate = template;
        _mediator.Publish(new FingerprintTemplateRecivedNotification { Template = template }).GetAwaiter().GetResult();
    }
}
