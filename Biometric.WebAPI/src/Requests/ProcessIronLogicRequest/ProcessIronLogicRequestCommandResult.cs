/*
 * Holds the untyped result that a ProcessIronLogicRequestCommand handler produces.
 */
namespace Biometric.WebAPI.Requests.ProcessIronLogicRequest;

public class ProcessIronLogicRequestCommandResult
{
    public object Result { get; set; }
}
