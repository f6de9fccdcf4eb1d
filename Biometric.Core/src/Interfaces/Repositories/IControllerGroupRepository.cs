/*
 * Storage for controller groups: list them all, or look one up by group id or by the internal id
 * of a controller in it, and both lookups may return null. Save both creates or updates a group
 * and adds a controller to it.
 */
using Biometric.Core.Enums;
using Biometric.Core.Models;


namespace Biometric.Core.Interfaces.Repositories;

public interface IControllerGroupRepository
{
    /// <summary>
    /// Получить все группы контроллеров
    /// </summary>
    IReadOnlyList<ControllerGroup> GetControllerGroups();

    /// <summary>
    /// Получить группу контроллеров по Id
    /// </summary>
    /// <returns>Группа контроллеров</returns>
    ControllerGroup? GetGroupById(int groupId);

    /// <summary>
    /// Получить группу контроллеров к которой принадлежит
    /// контроллер по Id контроллера
    /// </summary>
    /// <returns>Группа контроллеров</returns>
    ControllerGroup? GetGroupByControllerId(int controllerInternalId);

    /// <summary>
    /// Сохранить или создать группу контроллеров.
    /// Добавить контроллер в группу контроллеров.
    /// </summary>
    void Save(ControllerGroup controllerGroup);
}
