/*
 * Two entry points for handling an AttendanceEvent from a controller. One returns a Task to await
 * and the other runs synchronously; implementers must provide both.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.EventProcessors;

public interface IEventProcessor
{

    /// <summary>
    /// Асинхронная обработка событий от контроллера
    /// </summary>
    /// <param name="eventToProcess">Событие для обработки</param>
    /// <returns>Задача, выполняющая асинхронную обработку события</returns>
    Task ProcessControllerEventAsync(AttendanceEvent eventToProcess);

    /// <summary>
    /// Синхронная обработка событий от контроллера
    /// </summary>
    /// <param name="eventToProcess">Событие для обработки</param>
    void ProcessControllerEvent(AttendanceEvent eventToProcess);
}
