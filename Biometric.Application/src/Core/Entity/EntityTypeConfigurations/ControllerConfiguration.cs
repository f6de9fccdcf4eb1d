/*
 * EF Core mapping that keys Controller on InternalId and declares a reference navigation to
 * License. License declares the matching Controllers collection.
 */
using Biometric.Application.Core.Entity.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Application.Core.Entity.EntityTypeConfigurations;
public class ControllerConfiguration : IEntityTypeConfiguration<Controller>
{
    public void Configure(EntityTypeBuilder<Controller> builder)
    {
        builder.HasKey(c => c.InternalId);
        builder.HasOne(c => c.License);
    }
}
