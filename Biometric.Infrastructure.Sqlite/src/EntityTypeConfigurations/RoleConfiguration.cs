/*
 * Sets the Role key and its many-to-many link to access rights.
 */
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;

public class RoleConfiguration : IEntityTypeConfiguration<Role>
{
    public void Configure(EntityTypeBuilder<Role> builder)
    {
        builder.HasKey(e => e.Id);

        // No navigation back from AccessRight, so EF Core supplies the join table.
        builder.HasMany<AccessRight>(e => e.AccessRights)
            .WithMany();
    }
}
