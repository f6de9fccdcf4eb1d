/*
 * Contract that builds an infrastructure-layer IronLogicClient for a given Controller.
 */
using Biometric.Core.Models;
using Biometric.Infrastructure.IronLogic;

namespace Biometric.Application.Interfaces
{
    public interface IIronLogicControllerClientFactory
    {
        public IronLogicClient Create(Controller controller);
    }
}
