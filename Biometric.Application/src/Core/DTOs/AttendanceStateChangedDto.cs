/*
 * Pairs an Attendance record with a BiometricEventDto; neither property is required, so either may
 * stay null.
 */
using Biometric.Application.Core.Entity.Models;

namespace Biometric.Application.Core.DTOs;

public sealed class AttendanceStateChangedDto
{
    public Attendance Attendance { get; set; }

    public BiometricEventDto BiometricEvent { get; set; }
}
