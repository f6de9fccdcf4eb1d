/*
 * EF Core mapping that keys AccessRight on Id and declares its Roles collection navigation. The
 * other side of that relationship is left to EF Core conventions.
 */
using Biometric.Application.Core.Entity.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Application.Core.Entity.EntityTypeConfigurations;

public class AccessRightConfiguration : IEntityTypeConfiguration<AccessRight>
{
    public void Configure(EntityTypeBuilder<AccessRight> builder)
    {
        builder.HasKey(e => e.Id);
        builder.HasMany(e => e.Roles);
    }
}
