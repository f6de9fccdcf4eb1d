/*
 * Configures the Employee key and its role, face and fingerprint links.
 */
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;

public class EmployeeConfiguration : IEntityTypeConfiguration<Employee>
{
    public void Configure(EntityTypeBuilder<Employee> builder)
    {
        builder.HasKey(e => e.InternalId);
        // Many-to-many with no navigation back from Role, so EF Core supplies the join table.
        builder.HasMany<Role>(e => e.Roles)
            .WithMany();

        // Face and Fingerprint get no navigation back to Employee.
        builder.HasMany<Face>(e => e.Faces)
            .WithOne();

        builder.HasMany<Fingerprint>(e => e.Fingerprints)
            .WithOne();
    }
}
