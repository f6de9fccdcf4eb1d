/*
 * A device record with a title, model, working mode, license, enabled flag and a free-form
 * Settings string holding model-specific configuration. A copy with the same Id can be checked and
 * merged into this instance.
 */
using System;

namespace Biometric.Application.Core.Entity.Models;

public class Controller : IEntity
{
    public int InternalId { get; set; }
    public int Id { get; set; }
    public required string Title { get; set; }
    /// <summary>
    /// Every type of contoller needs to store it's own settings, that is why this property exist. For example Hikvision and ZK will definately have different properties.
    /// </summary>
    public required string Settings { get; set; }
    public ControllerModelEnum ControllerModel { get; set; }
    public WorkingMode WorkingMode { get; set; }
    public License License { get; set; }
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Returns true only when the Ids match and the Settings, Title, model, mode or License differ.
    /// IsEnabled and InternalId are ignored, and License is compared by reference.
    /// </summary>
    public bool HasChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Controller)) throw new ArgumentException("Wrong entity type");
        var controller = (Controller)entity;
        return controller.Id == Id && (controller.Settings != Settings 
            || controller.Title != Title 
            || controller.ControllerModel != ControllerModel 
            || controller.WorkingMode != WorkingMode
            || controller.License != License);
    }

    /// <summary>
    /// Id, InternalId and IsEnabled are left as they are, so a locally set enabled flag survives
    /// the update.
    /// </summary>
    public IEntity ApplyChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Controller)) throw new ArgumentException("Wrong entity type");
        var downLoaded = (Controller)entity;
        Title = downLoaded.Title;
        Settings = downLoaded.Settings;
        License = downLoaded.License;
        ControllerModel = downLoaded.ControllerModel;
        WorkingMode = downLoaded.WorkingMode;
        return this;
    }

    public override string ToString()
    {
        return $"{Title} ({Id})";
    }

}
