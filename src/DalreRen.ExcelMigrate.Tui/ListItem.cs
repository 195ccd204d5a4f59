/*
 * Wraps a Team, Channel or null for list display; null shows as Change Team, and the conversion
 * methods throw InvalidCastException on any other type.
 */
using Microsoft.Graph.Models;

namespace DalreRen.ExcelMigrate.Tui;

internal record ListItem(object? Inner)
{
    public override string ToString()
    {
        return Inner switch
        {
            Team t => t.DisplayName!,
            Channel c => c.DisplayName!,
            null => "Change Team",
            _ => "unknown item"
        };
    }

    public Team IntoTeam()
    {
        return (Inner as Team) ?? throw new InvalidCastException();
    }

    public Channel IntoChannel()
    {
        return (Inner as Channel) ?? throw new InvalidCastException();
    }
}
