/*
 * EF Core mapping that keys Role on Id and declares its Employees and AccessRights collections.
 * These match the Roles collections declared on Employee and AccessRight.
 */
using Biometric.Application.Core.Entity.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Application.Core.Entity.EntityTypeConfigurations;

public class RoleConfiguration : IEntityTypeConfiguration<Role>
{
    public void Configure(EntityTypeBuilder<Role> builder)
    {
        builder.HasKey(e => e.Id);
        builder.HasMany(e => e.Employees);
        builder.HasMany(e => e.AccessRights);
    }
}
