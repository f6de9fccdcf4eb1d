/*
 * MobileEndpoints returns Result with status 400 when IsError is set, else with 200.
 */
namespace Biometric.WebAPI.Requests.ProcessMobileRequest;

public class ProcessMobileRequestCommandResult
{
    public string Result { get; set; }
    public bool IsError { get; set; }
}
