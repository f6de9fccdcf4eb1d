/*
 * Stored fingerprint data: a Number, a template string, an int Owner and a deleted flag, matched
 * to incoming copies by Id like the other entities.
 */
using System;

namespace Biometric.Application.Core.Entity.Models;

public class Fingerprint : IEntity
{
    public int InternalId { get; set; }
    public int Id { get; set; }
    public int Number { get; set; }
    public string FingerprintData { get; set; }
    public int Owner { get; set; }
    public bool IsDeleted { get; set; }

    /// <summary>
    /// For example, with this record's Id at 7, a copy with Id 7 that differs only in IsDeleted
    /// returns true. The same copy with Id 8 returns false.
    /// </summary>
    public bool HasChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Fingerprint)) throw new ArgumentException("Wrong entity type");
        var fp = (Fingerprint)entity;
        return fp.Id == Id 
            && (fp.InternalId != InternalId
            || fp.Number != Number 
            || fp.FingerprintData != FingerprintData 
            || fp.Owner != Owner
            || fp.IsDeleted != IsDeleted);

    }

    /// <summary>
    /// Leaves Id and InternalId untouched, so the stored row keeps its key.
    /// </summary>
    public IEntity ApplyChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Fingerprint)) throw new ArgumentException("Wrong entity type");
        var fp = (Fingerprint)entity;
        Number = fp.Number;
        Owner = fp.Owner;
        FingerprintData = fp.FingerprintData;
        IsDeleted = fp.IsDeleted;
        return this;

    }
}
