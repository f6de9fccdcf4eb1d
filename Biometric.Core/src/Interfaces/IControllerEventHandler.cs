/*
 * Event handler contract with one overload for ControllerEvent and one for MobileEvent, chosen by
 * the argument's static type.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces
{
    /// <summary>
    /// Интерфейс обработки событий от контроллера
    /// </summary>
    public interface IControllerEventHandler
    {
        /// <summary>
        /// Обработать событие
        /// </summary>
        void HandleEvent(ControllerEvent controllerEvent);
        void HandleEvent(MobileEvent mobileEvent);
    }
}
