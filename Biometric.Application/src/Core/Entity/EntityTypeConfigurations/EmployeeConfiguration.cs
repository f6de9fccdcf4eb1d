/*
 * EF Core mapping that keys Employee on InternalId and declares the Roles collection navigation.
 * The other side of that relationship is left to conventions.
 */
using Biometric.Application.Core.Entity.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Application.Core.Entity.EntityTypeConfigurations;

public class EmployeeConfiguration : IEntityTypeConfiguration<Employee>
{
    public void Configure(EntityTypeBuilder<Employee> builder)
    {
        builder.HasKey(e => e.InternalId);
        builder.HasMany(e => e.Roles);
    }
}
