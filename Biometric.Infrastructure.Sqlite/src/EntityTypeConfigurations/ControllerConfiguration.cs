/*
 * Configures the Controller key and its link to a License.
 */
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;

public class ControllerConfiguration : IEntityTypeConfiguration<Controller>
{
    public void Configure(EntityTypeBuilder<Controller> builder)
    {
        builder.HasKey(e => e.InternalId);
        // No foreign key is named here, so EF Core conventions pick or create one.
        builder.HasOne<License>(e => e.License); // Configure the navigation property
    }
}
