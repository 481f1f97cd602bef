using Microsoft.Data.Sqlite;

namespace Oblalix.Net.Core;

public static class SqliteConnectionStringHelper
{
    /// <summary>
    /// Places a relative Data Source under the data directory, creating it if missing; an absolute
    /// path, :memory: or no data directory leave the connection string as it is.
    /// </summary>
    public static string Resolve(string connectionString, string? dataDirectory)
    {
        var builder = new SqliteConnectionStringBuilder(connectionString);
        if (string.IsNullOrWhiteSpace(dataDirectory) || builder.DataSource == ":memory:" || Path.IsPathRooted(builder.DataSource))
        {
            return connectionString;
        }

        Directory.CreateDirectory(dataDirectory);
        builder.DataSource = Path.Combine(dataDirectory, builder.DataSource);
        return builder.ToString();
    }
}
