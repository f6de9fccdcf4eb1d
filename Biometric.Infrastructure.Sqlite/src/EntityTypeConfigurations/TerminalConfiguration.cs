/*
 * Sets the Terminal key and ties each Terminal to one TerminalGroup.
 */
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;

public class TerminalConfiguration : IEntityTypeConfiguration<Terminal>
{
    public void Configure(EntityTypeBuilder<Terminal> builder)
    {
        builder.HasKey(x => x.Id);
        // The same relationship is declared from the group side, naming the same two navigations.
        builder.HasOne<TerminalGroup>(x => x.TerminalGroup)
            .WithMany(t => t.Terminals);
    }
}
