/*
 * A stored raw controller event, kept as a JSON string with a processed flag. It has no remote
 * identity, so Id and both change-tracking methods throw NotSupportedException.
 */
using System;

namespace Biometric.Application.Core.Entity.Models;

public class ControllerEvent : IEntity
{
    public int InternalId { get; set; }
    public string EventJson { get; set; }
    public bool IsProcessed { get; set; }
    #region Not Actual
    public int Id { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

    public IEntity ApplyChanges(IEntity entity)
    {
        throw new NotSupportedException();
    }

    public bool HasChanges(IEntity entity)
    {
        throw new NotSupportedException();
    }
    #endregion
}
