/*
 * Sets the TerminalGroup key and its one-to-many collection of terminals.
 */
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;

public class TerminalGroupConfiguration : IEntityTypeConfiguration<TerminalGroup>
{
    public void Configure(EntityTypeBuilder<TerminalGroup> builder)
    {
        // The Terminals relationship below mirrors TerminalConfiguration, so keep both sides in
        // step when changing it.
        builder.HasKey(x => x.Id);

        // Configure the relationship
        builder.HasMany<Terminal>(x => x.Terminals)
            .WithOne(t => t.TerminalGroup);
    }
}
