/*
 * Contract for saving EventLog entries one at a time and reading them back in filtered async
 * batches.
 */
using System.Linq.Expressions;
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories;

public interface IEventRepository
{
    IAsyncEnumerable<List<EventLog>> GetEventsAsync(Expression<Func<EventLog, bool>> predicate, int batchSize = 100);
    Task SaveAsync(EventLog eventLog);
}
