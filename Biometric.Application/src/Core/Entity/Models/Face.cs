/*
 * Stored face data: a model string, an image string, an int Owner and a deleted flag, matched to
 * incoming copies by Id.
 */
using System;

namespace Biometric.Application.Core.Entity.Models;

public class Face: IEntity
{
    public int InternalId { get; set; }
    public int Id { get; set; }
    public string FaceModelData { get; set; }
    public int Owner { get; set; }
    public string FaceImg { get; set; }
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Returns true only when the Ids match and InternalId, model data, owner, image or deleted
    /// flag differ. A copy with another Id never counts as changed, whatever it holds.
    /// </summary>
    public bool HasChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Face)) throw new ArgumentException("Wrong entity type");
        var face = (Face)entity;
        return face.Id == Id 
            && (face.InternalId != InternalId
            || face.FaceModelData != FaceModelData 
            || face.Owner != Owner 
            || face.FaceImg != FaceImg
            || face.IsDeleted != IsDeleted);

    }

    /// <summary>
    /// Copies the data fields but not Id or InternalId.
    /// </summary>
    public IEntity ApplyChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Face)) throw new ArgumentException("Wrong entity type");
        var face = (Face)entity;
        FaceModelData = face.FaceModelData;
        Owner = face.Owner;
        FaceImg = face.FaceImg;
        IsDeleted = face.IsDeleted;
        return this;

    }
}
