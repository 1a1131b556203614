/*
 * Bundles a path, project settings and a connection getter, and hands each one back unchanged
 * through its getter. The getter takes a path, the settings and a database kind and returns a
 * connection with its dialect, the same shape that EntryCollection calls.
 */
using System;
using Codabix.Common;
using Codabix.Configuration;

internal sealed class ConnectionProvider
{
	private readonly string path;
	private readonly CodabixProjectSettings settings;
	private readonly Func<string, CodabixProjectSettings, DatabaseKind, ValueTuple<System.Data.Common.DbConnection, DatabaseDialect>> connectionGetter;

	public ConnectionProvider(string path, CodabixProjectSettings settings, Func<string, CodabixProjectSettings, DatabaseKind, ValueTuple<System.Data.Common.DbConnection, DatabaseDialect>> connectionGetter)
	{
		this.path = path;
		this.settings = settings;
		this.connectionGetter = connectionGetter;
	}

	public string GetPath() => path;

	public CodabixProjectSettings GetSettings() => settings;

	public Func<string, CodabixProjectSettings, DatabaseKind, ValueTuple<System.Data.Common.DbConnection, DatabaseDialect>> GetConnectionGetter() => connectionGetter;
}
