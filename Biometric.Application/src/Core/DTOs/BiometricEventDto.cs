/*
 * Carries one biometric event: the employee, the reporting controller, its timestamp and an
 * optional open-action flag.
 */
using Biometric.Application.Core.Entity.Models;
using System;

namespace Biometric.Application.Core.DTOs;

public sealed class BiometricEventDto
{
    public Employee Employee { get; set; } = null!;
    public DateTimeOffset DateTime { get; set; }
    public bool? IsOpenAction { get; set; }
    public Controller Controller { get; set; } = null!;
}
