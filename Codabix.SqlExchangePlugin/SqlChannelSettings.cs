using Oracle.ManagedDataAccess.Client;
using System;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Linq.Expressions;
using MySqlConnector;
using Npgsql;
using System.Threading;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.Plugin;
using Microsoft.Data.SqlClient;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.NodeConfiguration;
using Codabix.SqlExchangePlugin;

internal sealed class SqlChannelSettings : CodabixExchangeChannelSettings
{
#region Database Connection

    /// <summary>
    /// Gets the server type of the database server.
    /// </summary>
    [CodabixEntity(DisplayName = "Server Type", DefaultValue = SqlChannelServerType.MySQL, Description = "Type of the server to connect to.", Order = 10)]
    public SqlChannelServerType ServerType
    {
        get { return GetValue<SqlChannelServerType>(defaultValue: SqlChannelServerType.MySQL); }
    }

    /// <summary>
    /// Gets the hostname or ip address of the target database server.
    /// </summary>
    [CodabixEntity(DisplayName = "Server", DefaultValue = "", Description = "Hostname, DNS-Name or IP address of the database server.", Order = 20)]
    public string Server
    {
        get { return GetValue<string>(defaultValue: ""); }
    }

    /// <summary>
    /// Gets a value indicating the tcp port of the server, or 0.
    /// </summary>
    [CodabixEntity(DisplayName = "Port", DefaultValue = 0, Description = "The TCP port of the database server, or 0 to use the default port or to not use a port.", Order = 30)]
    public int Port
    {
        get { return GetValue<int>(defaultValue: 0); }
    }

    /// <summary>
    /// Gets a value indicating whether to use a secure SSL/TLS connection or not.
    /// </summary>
    [CodabixEntity(DisplayName = "Use SSL/TLS", DefaultValue = false, Description = "Specifies whether to use a secure SSL/TLS connection.", Order = 35)]
    public bool UseSsl
    {
        get { return GetValue<bool>(defaultValue: false); }
    }

    /// <summary>
    /// Gets the database name, or data source name (DSN) for ODBC, which is used to access the database.
    /// </summary>
    [CodabixEntity(DisplayName = "Database Name", DefaultValue = "", Description = "The database name, or or data source name (DSN) for ODBC.", Order = 40)]
    public string DatabaseName
    {
        get { return GetValue<string>(defaultValue: ""); }
    }

    /// <summary>
    /// Gets a value indicating whether to use the Windows Authentication instead of using Username/Password.
    /// </summary>
    [CodabixEntity(DisplayName = "Use Windows Authentication", DefaultValue = false, Description = "Specifies whether to use Windows Authentication rather than Username/Password.", Order = 45)]
    public bool UseWindowsAuthentication
    {
        get { return GetValue<bool>(defaultValue: false); }
    }

    /// <summary>
    /// Gets the username which is used to establish the database connection.
    /// </summary>
    [CodabixEntity(DisplayName = "Username", DefaultValue = "", Description = "The username which is used to establish the database connection.", Order = 50)]
    public string Username
    {
        get { return GetValue<string>(defaultValue: ""); }
    }

    /// <summary>
    /// Gets the password for the username.
    /// </summary>
    [CodabixEntity(DisplayName = "Password", DefaultValue = "", Description = "The password for the username.", Order = 60)]
    [CodabixEntityValueType(typeof(CodabixEntityPasswordValueTypeProvider))]
    public string Password
    {
        get { return GetValue<string>(defaultValue: ""); }
    }

    /// <summary>
    /// Gets a value indicating the timeout in seconds to use when connecting to the DB.
    /// </summary>
    [CodabixEntity(DisplayName = "Connect Timeout", DefaultValue = 30, Description = "Timeout in seconds to use when connecting to the DB.", Order = 70)]
    public int ConnectTimeout
    {
        get { return GetValue<int>(defaultValue: 30); }
    }

    /// <summary>
    /// Gets a value indicating the timeout in seconds to use when running a db command.
    /// </summary>
    [CodabixEntity(DisplayName = "Command Timeout", DefaultValue = 60, Description = "The timeout in seconds to use when running a DB command.", Order = 80)]
    public int CommandTimeout
    {
        get { return GetValue<int>(defaultValue: 60); }
    }

    /// <summary>
    /// Gets the maximum number of rows stored when reading a ResultSet from a procedure.
    /// </summary>
    [CodabixEntity(DisplayName = "Default Page Size", DefaultValue = 100, Description = "The maximum number of rows stored when reading a Result Set from a procedure.", Order = 90)]
    public int DefaultPageSize
    {
        get { return GetValue<int>(defaultValue: 100); }
    }

    /// <summary>
    /// Gets the timezone interpretation of any <see cref="DateTime"/> value if <see cref="DateTime.Kind"/> = <see cref="DateTimeKind.Unspecified"/>.
    /// </summary>
    [CodabixEntity(DisplayName = "DateTime Interpretation", DefaultValue = SqlChannelDateTimeInterpretation.UTC, Description = "The time zone interpretation of DateTime values with an unspecified time zone.", Order = 100)]
    public SqlChannelDateTimeInterpretation DateTimeInterpretation
    {
        get { return GetValue<SqlChannelDateTimeInterpretation>(defaultValue: SqlChannelDateTimeInterpretation.UTC); }
    }

    #endregion
}
