using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories;

/// <summary>
///     Репозиторий для работы с записями журнала событий EventLog в базе данных SQLite.
/// </summary>
public class EventRepository : IEventRepository
{
    private readonly IDbContextFactory<ApplicationContext> _contextFactory;

    public EventRepository(IDbContextFactory<ApplicationContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>
    ///     Асинхронно получает список записей журнала, соответствующих условию, с пагинацией.
    /// </summary>
    /// <param name="predicate">Условие фильтрации записей.</param>
    /// <param name="batchSize">Размер пакета для возврата за один раз (по умолчанию 100).</param>
    /// <returns>Асинхронный поток списков записей журнала.</returns>
    public async IAsyncEnumerable<List<EventLog>> GetEventsAsync(Expression<Func<EventLog, bool>> predicate,
        int batchSize = 100)
    {
        // One context serves every page, so it stays open until the caller stops enumerating; no
        // tracking keeps it from filling up with read rows.
        await using ApplicationContext context = await _contextFactory.CreateDbContextAsync();
        for (int i = 0;; i++)
        {
            // Ordering by InternalId gives each page a stable position, so Skip(i * batchSize)
            // neither repeats nor drops rows between pages. With batchSize 100, page 2 skips 200
            // rows. Rows added or removed while reading can still shift later pages.
            List<EventLog> events = await context.Events.AsNoTracking().Where(predicate).OrderBy(EventLogBasic => EventLogBasic.InternalId)
                    .Skip(i * batchSize).Take(batchSize).ToListAsync();
            // The stream ends only on an empty page, so a full last page costs one more query; a
            // batchSize of zero or less never ends the loop.
            if (events.Count == 0)
            {
                yield break;
            }

            yield return events;
        }
    }

    /// <summary>
    ///     Асинхронно сохраняет или обновляет запись журнала.
    /// </summary>
    /// <param name="eventLog">Запись журнала для сохранения или обновления.</param>
    public async Task SaveAsync(EventLog eventLog)
    {
        await using ApplicationContext context = await _contextFactory.CreateDbContextAsync();

        // The match is on InternalId alone; a row with no match is inserted as given.
        EventLog? existingEventLog = context.Events.FirstOrDefault(e => e.InternalId == eventLog.InternalId);
        if (existingEventLog != null)
        {
            existingEventLog.ExternalId = eventLog.ExternalId;
            existingEventLog.Metadata = eventLog.Metadata;
            existingEventLog.EventType = eventLog.EventType;
            existingEventLog.Timestamp = eventLog.Timestamp;
            existingEventLog.EmployeeExternalId = eventLog.EmployeeExternalId;
            existingEventLog.SecondEmployeeExternalId = eventLog.SecondEmployeeExternalId;
            existingEventLog.ControllerExternalId = eventLog.ControllerExternalId;
            existingEventLog.AttendanceInternalId = eventLog.AttendanceInternalId;
            // Updating CountOfSendingAttempts here is how send attempts are recorded.
            existingEventLog.CountOfSendingAttempts = eventLog.CountOfSendingAttempts;
        }

        else
        {
            context.Events.Add(eventLog);
        }

        await context.SaveChangesAsync();
    }
}
