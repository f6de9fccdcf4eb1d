/*
 * Pairs a controller with an active flag. The constructor sets both values, and both can still be
 * changed afterwards.
 */
using Biometric.Application.Core.Entity.Models;

namespace Biometric.Application.Core.DTOs;

public sealed class ControllerActivityStatusDto
{
    public ControllerActivityStatusDto(Controller controller, bool isActive)
    {
        Controller = controller;
        IsActive = isActive;
    }

    public Controller Controller { get; set; }
    public bool IsActive { get; set; }
}
