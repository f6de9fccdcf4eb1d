/*
 * A factory that returns the IControllerStrategy matching a given Controller, so callers can work
 * through the strategy instead of a model-specific service.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces
{
    public interface IControllerStrategyFactory
    {
        /// <summary>
        /// Создает стратегию для определенного контроллера
        /// </summary>
        /// <param name="controller">Контроллер</param>
        /// <returns>Стратегия</returns>
        IControllerStrategy CreateControllerStrategy(Controller controller);
    }
}
