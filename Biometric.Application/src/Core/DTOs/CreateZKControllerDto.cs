/*
 * Input for creating a controller from a title alone. WorkingMode can only be set within this
 * assembly.
 */
using Biometric.Application.Core.Entity.Models;

namespace Biometric.Application.Core.DTOs;

public sealed class CreateZKControllerDto
{
    public string Title { get; set; }
    public WorkingMode WorkingMode { get; internal set; }
}
