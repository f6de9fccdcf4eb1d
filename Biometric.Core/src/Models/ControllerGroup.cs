/*
 * Group of controllers that keeps both sides of the link in step: adding or removing a controller
 * also sets or clears that controller's ControllerGroup.
 */
using Biometric.Core.Enums;

namespace Biometric.Core.Models;

public class ControllerGroup
{
    public int Id { get; set; }

    public int ExternalId { get; set; }

    public string Name { get; set; } = null!;
    
    public List<Controller> Controllers { get; set; } = null!;

    public bool IsDeleted { get; set; }

    /// <summary>
    /// Returns the first IronLogic-model controller in list order, or null if there is none.
    /// </summary>
    public Controller? GetIronLogicController()
    {
        return Controllers.FirstOrDefault(c => c.ControllerModel == ControllerModelEnum.IronLogic);
    }

    public void AddController(Controller controller)
    {
        // Membership is decided by InternalId, so adding a duplicate does nothing and that
        // controller's group is not reassigned.
        if (Controllers.Any(c => c.InternalId == controller.InternalId))
            return;

        Controllers.Add(controller);
        controller.SetControllerGroup(this);
    }

    public void RemoveController(Controller controller)
    {
        Controller? removeController = Controllers.FirstOrDefault(c => c.InternalId == controller.InternalId);

        if (removeController is null) 
            return;

        Controllers.Remove(removeController);
        controller.SetControllerGroup(null);
    }

    public void MarkAsDeleted()
    {
        IsDeleted = true;
        Controllers.Clear();
    }

    public override string ToString() => $"{Id} ({ExternalId}) {Name}";
}
