/*
 * Defines the access-right entity and the two comparison helpers that EntityProvider uses when
 * merging incoming values into a stored row.
 */
using System;
using System.Collections.Generic;

namespace Biometric.Application.Core.Entity.Models
{
    public sealed class AccessRight : IEntity
    {
        public required int Id { get; set; }
        public required string Mode { get; set; }
        public required string Description { get; set; }
        public List<Role>? Roles { get; set; } = null;

        public IEntity ApplyChanges(IEntity entity)
        {
            // Requires exactly AccessRight; any other IEntity type throws ArgumentException.
            if (entity.GetType() != typeof(AccessRight))
            {
                throw new ArgumentException("Wrong entity type");
            }
            var accessRight = (AccessRight)entity;
            // Only Mode and Description are copied; Id and Roles keep their current values.
            Mode = accessRight.Mode;
            this.Description = accessRight.Description;
            return this;
        }

        public bool HasChanges(IEntity entity)
        {
            if (entity.GetType() != typeof(AccessRight))
            {
                throw new ArgumentException("Wrong entity type");
            }
            var accessRight = (AccessRight)entity;
            // True only for the same Id with a differing Mode or Description; a different Id
            // always gives false.
            return accessRight.Id == Id && (accessRight.Mode != Mode || accessRight.Description != Description);
        }
    }
}
