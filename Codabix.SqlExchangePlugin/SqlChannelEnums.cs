using Codabix;
using Codabix.EntityModel;

namespace Codabix.SqlExchangePlugin
{

  /// <summary>
  /// Specifies how date and time values of a database are interpreted.
  /// </summary>
  internal enum SqlChannelDateTimeInterpretation
  {
    /// <summary>
    /// UTC is 0, so an unset value of this enum means UTC.
    /// </summary>
    UTC = 0,
    Local = 1,
  }

  /// <summary>
  /// Specifies the kind of database server.
  /// </summary>
  internal enum SqlChannelServerType
  {
    [CodabixTypeValue(Name = "MySQL", DisplayName = "MySQL/MariaDB")]
    MySQL = 0,

    [CodabixTypeValue(Name = "MSSQL", DisplayName = "Microsoft SQL Server")]
    MSSQL = 1,

    /// <summary>
    /// PostgreSQL keeps 5 although listed third; members are identified by value, so reordering the
    /// list must never renumber them.
    /// </summary>
    [CodabixTypeValue(Name = "PostgreSQL", DisplayName = "PostgreSQL")]
    PostgreSQL = 5,

    [CodabixTypeValue(Name = "Oracle", DisplayName = "Oracle Database")]
    Oracle = 2,

    [CodabixTypeValue(Name = "ODBC", DisplayName = "ODBC")]
    ODBC = 3,

    [CodabixTypeValue(Name = "SQLite", DisplayName = "SQLite")]
    SQLite = 4,
  }
}
