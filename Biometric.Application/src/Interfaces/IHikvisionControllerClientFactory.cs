/*
 * Internal contract that builds a HikvisionControllerClient for a given Controller model.
 */
using Biometric.Application.Services;
using Biometric.Core.Models;

namespace Biometric.Application.Interfaces
{
    internal interface IHikvisionControllerClientFactory
    {
        public HikvisionControllerClient Create(Controller controller);
    }
}
