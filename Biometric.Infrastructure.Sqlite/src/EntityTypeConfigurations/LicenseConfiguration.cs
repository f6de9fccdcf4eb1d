/*
 * Configures License with Id as key and a one-to-many Controllers collection whose inverse and
 * foreign key are left to EF Core conventions.
 */
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;

public class LicenseConfiguration : IEntityTypeConfiguration<License>
{
    public void Configure(EntityTypeBuilder<License> builder)
    {
        builder.HasKey(e => e.Id);
        // Configure one-to-many relationship with Controllers
        builder.HasMany<Controller>(e => e.Controllers);
    }
}
