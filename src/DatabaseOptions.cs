using System.ComponentModel;
using System.Globalization;

namespace Oblalix.Net.Core;

public class DatabaseOptions
{
    public DatabaseProvider Type { get; set; }

    public string? SqliteDataDirectory { get; set; }
}

[TypeConverter(typeof(DatabaseProviderConverter))]
public enum DatabaseProvider
{
    Unknown,
    PostgreSql,
    MySql,
    Sqlite
}

/// <summary>
/// Reads the setting names PGSQL, MYSQL and SQLITE in any case; any other value is Unknown.
/// </summary>
public class DatabaseProviderConverter() : EnumConverter(typeof(DatabaseProvider))
{
    public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value) =>
        value.ToString()?.ToUpperInvariant() switch
        {
            "PGSQL" => DatabaseProvider.PostgreSql,
            "MYSQL" => DatabaseProvider.MySql,
            "SQLITE" => DatabaseProvider.Sqlite,
            _ => DatabaseProvider.Unknown
        };
}
