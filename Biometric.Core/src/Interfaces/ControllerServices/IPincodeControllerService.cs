/*
 * A single entry point that handles an entered pincode given as text; this contract has no start
 * or stop calls.
 */
namespace Biometric.Core.Interfaces.ControllerServices;

public interface IPincodeControllerService
{
    /// <summary>
    /// Обработать пинкод
    /// </summary>
    Task ProcessEvent(string pincode);
}
