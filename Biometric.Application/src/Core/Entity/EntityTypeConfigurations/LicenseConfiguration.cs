/*
 * EF Core mapping that keys License on Id and declares its Controllers collection. This is the
 * counterpart of the License navigation on Controller.
 */
using Biometric.Application.Core.Entity.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Application.Core.Entity.EntityTypeConfigurations;

public class LicenseConfiguration : IEntityTypeConfiguration<License>
{
    public void Configure(EntityTypeBuilder<License> builder)
    {
        builder.HasKey(e => e.Id);
        builder.HasMany(e => e.Controllers);
    }
}
