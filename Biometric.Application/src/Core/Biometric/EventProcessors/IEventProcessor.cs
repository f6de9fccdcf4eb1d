/*
 * Contract for handling a single biometric event DTO, returning nothing.
 */
using Biometric.Application.Core.DTOs;

namespace Biometric.Application.Core.Biometric.EventProcessors
{
    interface IEventProcessor
    {
        void ProcessBiometricEvent(BiometricEventDto eventDto);
    }
}
