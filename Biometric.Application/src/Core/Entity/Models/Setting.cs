/*
 * A named setting with a string value and an IsNeedToSend flag, matched to incoming copies by Id.
 */
using System;

namespace Biometric.Application.Core.Entity.Models;

public class Setting : IEntity
{
    public int InternalId { get; set; }
    public int Id { get; set; }
    public required string Name { get; set; }
    public string Value { get; set; }
    public bool IsNeedToSend { get; set; }

    /// <summary>
    /// Unlike the other entities, this also copies Id. InternalId and IsNeedToSend keep their local
    /// values.
    /// </summary>
    public IEntity ApplyChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Setting)) throw new ArgumentException("Wrong entity type");
        var setting = (Setting)entity;
        Id = setting.Id;
        Name = setting.Name;
        Value = setting.Value;
        return this;

    }

    /// <summary>
    /// Reports a change when the Ids match and Name, Value or IsNeedToSend differs. InternalId is
    /// not compared.
    /// </summary>
    public bool HasChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Setting)) throw new ArgumentException("Wrong entity type");
        var setting = (Setting)entity;
        return setting.Id == Id 
            && (setting.Name != Name 
            || setting.Value != Value
            || setting.IsNeedToSend != IsNeedToSend);
    }
}
