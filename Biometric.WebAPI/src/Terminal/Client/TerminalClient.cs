/*
 * Declares an internal contract for fetching controllers asynchronously, which the partial
 * TerminalClient class implements.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Biometric.Core.Models;

namespace Biometric.WebAPI.Terminal.Client;

internal interface ITerminalClient
{
    Task<IEnumerable<Controller>> GetControllers();
}

public partial class TerminalClient : ITerminalClient
{
}
