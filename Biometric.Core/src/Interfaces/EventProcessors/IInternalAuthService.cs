/*
 * Contract for authorizing the app's own operations through controller events.
 * WaitForAccessGranted takes an AccessRequest and completes with true or false, while
 * IsAccessReqested and ReqiredRight describe the pending request. The outcome reaches the
 * AccessEvent callback as an AccessResponse. LastAuthorizedEmployee is null when nobody was
 * authorized.
 */
using Biometric.Core.Authorization;
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.EventProcessors;

/// <summary>
/// AccessEvent and AccessRequsted are settable delegates: assigning one replaces any earlier
/// handler, while += adds another.
/// </summary>
public interface IInternalAuthService : IEventProcessor
{
    /// <summary>
    /// Событие приложения (оно получает данные только во время запроса авторизации)
    /// </summary>
    Action<AccessResponse> AccessEvent { get; set; }

    /// <summary>
    /// Обработчик запросов (помещает запрос и ждет пока запрос не обработается)
    /// </summary>
    Action<string> AccessRequsted { get; set; }

    /// <summary>
    /// Был ли запрос авторизации от программы
    /// </summary>
    bool IsAccessReqested { get; }

    /// <summary>
    /// Последний авторизованный сотрудник или null, если сотрудник не был авторизован
    /// </summary>
    Employee LastAuthorizedEmployee { get; }

    /// <summary>
    /// Требуемое право доступа для текущей операции Запроса на авторизацию
    /// </summary>
    string ReqiredRight { get; }

    /// <summary>
    /// Запрещает все запросы авторизации
    /// </summary>
    void CancelAllAccessRequests();

    /// <summary>
    /// Остановить Запрос на авторизацию
    /// </summary>
    void Logout();

    /// <summary>
    /// Ожидает авторизации пользователя
    /// </summary>
    /// <param name="request">Запрос на авторизацию</param>
    /// <returns>Есть ли доступ?</returns>
    Task<bool> WaitForAccessGranted(AccessRequest request);
}
