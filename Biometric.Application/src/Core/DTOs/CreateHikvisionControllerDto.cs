/*
 * Input for creating a controller with a title, address, web and API ports, and login credentials.
 * WorkingMode can only be set within this assembly.
 */
using Biometric.Application.Core.Entity.Models;

namespace Biometric.Application.Core.DTOs;

public sealed class CreateHikvisionControllerDto
{
    public string Title { get; set; }
    public string Address { get; set; }
    public int WebPort { get; set; }
    public int ApiPort { get; set; }
    public string Login { get; set; }
    public string Password { get; set; }
    public WorkingMode WorkingMode { get; internal set; }

}
