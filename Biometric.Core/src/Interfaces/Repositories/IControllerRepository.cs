/*
 * Contract for Controller records: lookup by internal or external id, listing all or only enabled
 * ones, saving with an int result, and deletion by internal id.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories;

public interface IControllerRepository
{
    Controller GetControllerByInternalId(int internalId);

    Controller GetControllerByExternalId(int externalId);

    IReadOnlyList<Controller> GetAllControllers();

    IReadOnlyList<Controller> GetEnabledCoontrollers();

    int Save(Controller controller);

    void DeleteControllerByInternalId(int internalId);
}
