/*
 * Empty abstract base for attendance events; MobileEvent derives from it.
 */
namespace Biometric.Core.Models;

public abstract class AttendanceEvent {}
