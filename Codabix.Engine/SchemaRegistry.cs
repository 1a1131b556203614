using System.Collections.Generic;
using System.Data;
using Codabix.Common;
using Codabix.Engine.Backup;

internal sealed class SchemaRegistry
{
	public SchemaRegistry(int version, List<KeyValuePair<DatabaseKind, TableDefinition>> schemes)
	{
		this._version = version;
		this._schemes = schemes;
	}

	/// <summary>
	/// Версия схемы
	/// </summary>
	private readonly int _version;

	/// <summary>
	/// Набор схем в разрезе типов БД
	/// </summary>
	private readonly List<KeyValuePair<DatabaseKind, TableDefinition>> _schemes;

	/// <summary>
	/// Схема версии 53
	/// </summary>
	/// <remarks>
	/// The tables of the schema the engine ships (StringTable.Database.cs; version 54 has the tables of 53). The lines marked
	/// with // are the tables and columns of the original product that this engine's schema does not have.
	/// </remarks>
	private static readonly SchemaRegistry _version53;
	static SchemaRegistry()
	{
		SchemaRegistry v53 = new(54, new()
		{
			new(DatabaseKind.Mssql,
				new(new()
				{
					new(Database.ManagedVariablesTableName,
						new()
						{
							new(Database.ManagedVariableListItemIdFieldName, DbType.String),
							new("StoredValueAsInteger", DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, false, false),
//					new(StringLookup.kz(-374809590),
//						new()
//						{
//							new(StringLookup.kz(-374810787), DbType.Int64),
//							new(StringLookup.kz(-374810774), DbType.String),
//							new(StringLookup.kz(-374810760), DbType.String),
//							new(StringLookup.kz(-374810872), DbType.String),
//							new(StringLookup.kz(-374810853), DbType.String),
//							new(StringLookup.kz(-374810860), DbType.String),
//							new(StringLookup.kz(-374810842), DbType.String),
//							new(StringLookup.kz(-374810819), DbType.String),
//							new(StringLookup.kz(-374810673), DbType.Int32),
//							new(StringLookup.kz(-374809283), DbType.Int32),
//							new(StringLookup.kz(-374810661), DbType.String),
//							new(StringLookup.kz(-374810665), DbType.String),
//							new(StringLookup.kz(-374810651), DbType.Binary),
//							new(StringLookup.kz(-374810743), DbType.String),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//							new(StringLookup.kz(-374810703), DbType.String),
//							new(StringLookup.kz(-374812604), DbType.Binary),
//							new(StringLookup.kz(-374812567), DbType.Boolean),
//						}, false, default, false, false),
					new(StringLookup.kz(-374809297),
						new()
						{
							new(StringLookup.kz(-374810787), DbType.Int64),
							new(StringLookup.kz(-374812559), DbType.String),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, CodabixBackupScanOptions.no_data, false, false),
					new(StringLookup.kz(-374809111),
						new()
						{
							new(StringLookup.kz(-374810787), DbType.Int64),
//							new(StringLookup.kz(-374812669), DbType.Int64),
							new(StringLookup.kz(-374810760), DbType.String),
							new(StringLookup.kz(-374810872), DbType.String),
							new(StringLookup.kz(-374812629), DbType.String),
							new(StringLookup.kz(-374812613), DbType.String),
							new(StringLookup.kz(-374812472), DbType.String),
							new(StringLookup.kz(-374810651), DbType.Binary),
							new(StringLookup.kz(-374812461), DbType.Binary),
							new(StringLookup.kz(-374810673), DbType.Int32),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, false, false),
					new(StringLookup.kz(-374809206),
						new()
						{
							new(StringLookup.kz(-374810787), DbType.Int64),
							new(StringLookup.kz(-374812523), DbType.String),
							new("uAccessType", DbType.Int32),
							new(StringLookup.kz(-374810673), DbType.Int32),
//							new(StringLookup.kz(-374812512), DbType.Int64),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, false, false),
					new(StringLookup.kz(-374809171),
						new()
						{
							new(StringLookup.kz(-374812495), DbType.Int64),
							new(StringLookup.kz(-374812345), DbType.Int64),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, false, false),
					new("tType",
						new()
						{
							new(StringLookup.kz(-374810787), DbType.Int64),
							new(StringLookup.kz(-374810673), DbType.Int32),
							new(StringLookup.kz(-374812523), DbType.String),
							new(StringLookup.kz(-374812336), DbType.String),
							new(StringLookup.kz(-374812314), DbType.String),
							new(StringLookup.kz(-374812300), DbType.String),
							new(StringLookup.kz(-374812409), DbType.Int32),
							new(StringLookup.kz(-374812394), DbType.Int32),
							new(StringLookup.kz(-374812381), DbType.String),
							new(StringLookup.kz(-374812368), DbType.Boolean),
							new(StringLookup.kz(-374812200), DbType.String),
							new(StringLookup.kz(-374812185), DbType.Int64),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, false, false),
					new(StringLookup.kz(-374809144),
						new()
						{
							new(StringLookup.kz(-374810787), DbType.Int64),
							new(StringLookup.kz(-374812280), DbType.Int64),
							new(StringLookup.kz(-374812523), DbType.String),
							new(StringLookup.kz(-374812336), DbType.String),
							new(StringLookup.kz(-374812314), DbType.String),
							new(StringLookup.kz(-374812283), DbType.String),
							new(StringLookup.kz(-374812271), DbType.Int64),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, false, false),
					new(StringLookup.kz(-374809545),
						new()
						{
							new(StringLookup.kz(-374810787), DbType.Int64),
							new(StringLookup.kz(-374812249), DbType.String),
							new(StringLookup.kz(-374812669), DbType.Int64),
							new(StringLookup.kz(-374812238), DbType.Int64),
							new(StringLookup.kz(-374812095), DbType.Int64),
							new(StringLookup.kz(-374812523), DbType.String),
							new(StringLookup.kz(-374812336), DbType.String),
							new(StringLookup.kz(-374812314), DbType.String),
							new(StringLookup.kz(-374809283), DbType.Int32),
							new(StringLookup.kz(-374812080), DbType.Int64),
							new(StringLookup.kz(-374810673), DbType.Int32),
							new(StringLookup.kz(-374812058), DbType.Binary),
							new(StringLookup.kz(-374812046), DbType.String),
							new(StringLookup.kz(-374812151), DbType.Int64),
							new(StringLookup.kz(-374812130), DbType.String),
							new(StringLookup.kz(-374812119), DbType.Int32),
							new(StringLookup.kz(-374812097), DbType.Int32),
							new(StringLookup.kz(-374811967), DbType.Int32),
							new(StringLookup.kz(-374811926), DbType.Double),
							new(StringLookup.kz(-374811918), DbType.Int64),
							new(StringLookup.kz(-374812027), DbType.Int64),
							new(StringLookup.kz(-374811991), DbType.Double),
							new(StringLookup.kz(-374811976), DbType.Double),
							new(StringLookup.kz(-374811829), DbType.Double),
							new(StringLookup.kz(-374811816), DbType.Double),
							new(StringLookup.kz(-374811796), DbType.Double),
							new(StringLookup.kz(-374811792), DbType.String),
							new(StringLookup.kz(-374811889), DbType.String),
							new(StringLookup.kz(-374811880), DbType.Int64),
							new(StringLookup.kz(-374811870), DbType.Int64),
							new(StringLookup.kz(-374811701), DbType.Int64),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, true, false),
//					new(StringLookup.kz(-374809563),
//						new()
//						{
//							new(StringLookup.kz(-374810787), DbType.Int64),
//							new(StringLookup.kz(-374808989), DbType.Int64),
//							new(StringLookup.kz(-374811695), DbType.Int64),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
//					new(StringLookup.kz(-374809329),
//						new()
//						{
//							new(StringLookup.kz(-374810787), DbType.Int64),
//							new(StringLookup.kz(-374810673), DbType.Int32),
//							new(StringLookup.kz(-374812523), DbType.String),
//							new(StringLookup.kz(-374812314), DbType.String),
//							new(StringLookup.kz(-374811656), DbType.String),
//							new(StringLookup.kz(-374811764), DbType.String),
//							new(StringLookup.kz(-374811759), DbType.Binary),
//							new(StringLookup.kz(-374811714), DbType.String),
//							new(StringLookup.kz(-374813620), DbType.Boolean),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
//					new(StringLookup.kz(-374809478),
//						new()
//						{
//							new(StringLookup.kz(-374810787), DbType.Int64),
//							new(StringLookup.kz(-374810673), DbType.Int32),
//							new(StringLookup.kz(-374812523), DbType.String),
//							new(StringLookup.kz(-374812314), DbType.String),
//							new(StringLookup.kz(-374813603), DbType.Int64),
//							new(StringLookup.kz(-374813588), DbType.String),
//							new(StringLookup.kz(-374813577), DbType.Int32),
//							new(StringLookup.kz(-374813669), DbType.Int32),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
//					new(StringLookup.kz(-374809272),
//						new()
//						{
//							new(StringLookup.kz(-374810787), DbType.Int64),
//							new(StringLookup.kz(-374813640), DbType.Int64),
//							new(StringLookup.kz(-374813496), DbType.Int64),
//							new(StringLookup.kz(-374813499), DbType.Int64),
//							new(StringLookup.kz(-374813470), DbType.Int64),
//							new(StringLookup.kz(-374813452), DbType.Int32),
//							new(StringLookup.kz(-374813561), DbType.String),
//							new(StringLookup.kz(-374813552), DbType.String),
//							new(StringLookup.kz(-374813521), DbType.Boolean),
//							new(StringLookup.kz(-374810673), DbType.Int32),
//							new(StringLookup.kz(-374813507), DbType.DateTime),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
//					new(StringLookup.kz(-374809190),
//						new()
//						{
//							new(StringLookup.kz(-374813371), DbType.Int64),
//							new(StringLookup.kz(-374812345), DbType.Int64),
//							new(StringLookup.kz(-374813330), DbType.Boolean),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
//					new(StringLookup.kz(-374809116),
//						new()
//						{
//							new(StringLookup.kz(-374810787), DbType.Int64),
//							new(StringLookup.kz(-374812345), DbType.Int64),
//							new(StringLookup.kz(-374810673), DbType.Int32),
//							new(StringLookup.kz(-374809283), DbType.Int32),
//							new(StringLookup.kz(-374813313), DbType.Int64),
//							new(StringLookup.kz(-374813426), DbType.String),
//							new(StringLookup.kz(-374813412), DbType.DateTime),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
//					new(StringLookup.kz(-374809243),
//						new()
//						{
//							new(StringLookup.kz(-374813371), DbType.Int64),
//							new(StringLookup.kz(-374813401), DbType.Int64),
//							new(StringLookup.kz(-374813237), DbType.Int64),
//							new(StringLookup.kz(-374810673), DbType.Int32),
//							new(StringLookup.kz(-374813244), DbType.Int32),
//							new(StringLookup.kz(-374813207), DbType.DateTime),
//							new(StringLookup.kz(-374813187), DbType.Int32),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
//					new(StringLookup.kz(-374809558),
//						new()
//						{
//							new(StringLookup.kz(-374810787), DbType.Int64),
//							new(StringLookup.kz(-374813308), DbType.String),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
//					new(StringLookup.kz(-374809249),
//						new()
//						{
//							new(StringLookup.kz(-374810787), DbType.Int64),
//							new(StringLookup.kz(-374813371), DbType.Int64),
//							new(StringLookup.kz(-374812345), DbType.Int64),
//							new(StringLookup.kz(-374813401), DbType.Int64),
//							new(StringLookup.kz(-374810673), DbType.Int32),
//							new(StringLookup.kz(-374813507), DbType.DateTime),
//							new(StringLookup.kz(-374813293), DbType.Int64),
//							new(StringLookup.kz(-374813280), DbType.String),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
					new(StringLookup.kz(-374809452),
						new()
						{
							new(StringLookup.kz(-374813496), DbType.Int64),
							new(StringLookup.kz(-374812495), DbType.Int64),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, false, false),
//					new(StringLookup.kz(-374809406),
//						new()
//						{
//							new(StringLookup.kz(-374813257), DbType.Int64),
//							new(StringLookup.kz(-374813496), DbType.Int64),
//							new(StringLookup.kz(-374813096), DbType.Int64),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
					new(StringLookup.kz(-374809416),
						new()
						{
							new(StringLookup.kz(-374813496), DbType.Int64),
							new(StringLookup.kz(-374813074), DbType.Int64),
							new(StringLookup.kz(-374813452), DbType.Int32),
//							new(StringLookup.kz(-374813059), DbType.Int32),
							new(StringLookup.kz(-374812080), DbType.Int64),
							new(StringLookup.kz(-374812283), DbType.String),
							new(StringLookup.kz(-374813171), DbType.Int32),
							new(StringLookup.kz(-374813154), DbType.String),
							new(StringLookup.kz(-374813507), DbType.DateTime),
							new(StringLookup.kz(-374813137), DbType.Int64),
							new(StringLookup.kz(-374812984), DbType.DateTime),
							new(StringLookup.kz(-374812962), DbType.Int64),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, false, false),
//					new(StringLookup.kz(-374809386),
//						new()
//						{
//							new(StringLookup.kz(-374813496), DbType.Int64),
//							new(StringLookup.kz(-374813096), DbType.Int64),
//							new(StringLookup.kz(-374812959), DbType.Int64),
//							new(StringLookup.kz(-374813041), DbType.Int32),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
//					new(StringLookup.kz(-374809467),
//						new()
//						{
//							new(StringLookup.kz(-374813074), DbType.Int64),
//							new(StringLookup.kz(-374813038), DbType.Int64),
//							new(StringLookup.kz(-374813021), DbType.Int32),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
//					new(StringLookup.kz(-374809320),
//						new()
//						{
//							new(StringLookup.kz(-374810787), DbType.Int64),
//							new(StringLookup.kz(-374810673), DbType.Int32),
//							new(StringLookup.kz(-374812523), DbType.String),
//							new(StringLookup.kz(-374812314), DbType.String),
//							new(StringLookup.kz(-374809283), DbType.Int32),
//							new(StringLookup.kz(-374813006), DbType.Int32),
//							new(StringLookup.kz(-374812834), DbType.String),
//							new(StringLookup.kz(-374812826), DbType.String),
//							new(StringLookup.kz(-374812811), DbType.Int64),
//							new(StringLookup.kz(-374812912), DbType.String),
//							new(StringLookup.kz(-374812891), DbType.String),
//							new(StringLookup.kz(-374812731), DbType.String),
//							new(StringLookup.kz(-374812697), DbType.String),
//							new(StringLookup.kz(-374812792), DbType.String),
//							new(StringLookup.kz(-374812776), DbType.Int32),
//							new(StringLookup.kz(-374812754), DbType.Int32),
//							new(StringLookup.kz(-374812421), DbType.Int64),
//							new(StringLookup.kz(-374810725), DbType.DateTime),
//							new(StringLookup.kz(-374812532), DbType.Int64),
//							new(StringLookup.kz(-374810706), DbType.DateTime),
//						}, false, default, false, false),
					new("tScript",
						new()
						{
							new(StringLookup.kz(-374810787), DbType.Int64),
							new(StringLookup.kz(-374812523), DbType.String),
							new(StringLookup.kz(-374812314), DbType.String),
							new("uEditorStrictness", DbType.Int32),
							new("uScriptState", DbType.Int32),
							new("uCurrentScriptState", DbType.Int32),
							new("uSourceScript", DbType.String),
							new("uCompiledSourceScript", DbType.String),
							new("uCompiledScript", DbType.String),
							new("uCompiledScriptDeclaration", DbType.String),
							new("uCompiledScriptSourceMap", DbType.String),
							new("uRevision", DbType.Int64),
							new(StringLookup.kz(-374810673), DbType.Int32),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, false, false),
					new("tCondition",
						new()
						{
							new(StringLookup.kz(-374810787), DbType.Int64),
							new(StringLookup.kz(-374812523), DbType.String),
							new(StringLookup.kz(-374810673), DbType.Int32),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, false, false),
					new("tNotification",
						new()
						{
							new(StringLookup.kz(-374810787), DbType.Int64),
							new(StringLookup.kz(-374813496), DbType.Int64),
							new("uCondition", DbType.Int64),
							new("uCreationTimestamp", DbType.DateTime),
							new("uHeader", DbType.String),
							new("uBody", DbType.String),
							new(StringLookup.kz(-374810673), DbType.Int32),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, false, default, false, false),
				}, new()
				{
					new(StringLookup.kz(-374808989), DbType.Int64),
//					new(StringLookup.kz(-374809087), DbType.Int64),
//					new(StringLookup.kz(-374809017), DbType.Int64),
				})),
			new(DatabaseKind.MySql,
				new(new()
				{
					new(StringLookup.kz(-374809358),
						new()
						{
							new(StringLookup.kz(-374810787), DbType.Int64),
							new(StringLookup.kz(-374813496), DbType.Int64),
							new(StringLookup.kz(-374813074), DbType.Int64),
							new(StringLookup.kz(-374813452), DbType.Int32),
							new(StringLookup.kz(-374812080), DbType.Int64),
							new(StringLookup.kz(-374812283), DbType.String),
							new(StringLookup.kz(-374813171), DbType.Int32),
							new(StringLookup.kz(-374813154), DbType.String),
							new(StringLookup.kz(-374813507), DbType.DateTime),
							new(StringLookup.kz(-374813137), DbType.Int64),
							new(StringLookup.kz(-374812984), DbType.DateTime),
							new(StringLookup.kz(-374812962), DbType.Int64),
							new(StringLookup.kz(-374812421), DbType.Int64),
							new(StringLookup.kz(-374810725), DbType.DateTime),
							new(StringLookup.kz(-374812532), DbType.Int64),
							new(StringLookup.kz(-374810706), DbType.DateTime),
						}, true, CodabixBackupScanOptions.skip_schema, false, true),
				}, new()
				{
//					new(StringLookup.kz(-374809167), DbType.Int64),
				})),
		});

		_version53 = v53;
	}

	/// <summary>
	/// Gets the schema of the project databases of this engine version.
	/// </summary>
	public static SchemaRegistry GetDefault() => _version53;

	public int GetVersion() => this._version;

	/// <summary>
	/// Gets the tables and sequences of each database, the main database first.
	/// </summary>
	public IReadOnlyList<KeyValuePair<DatabaseKind, TableDefinition>> GetDatabases() => this._schemes;

	/// <summary>
	/// Gets the names of the tables of the database <paramref name="databaseKind"/>.
	/// </summary>
	public IEnumerable<string> GetTableNames(DatabaseKind databaseKind)
	{
		foreach (var database in this._schemes)
		{
			if (database.Key == databaseKind)
			{
				foreach (var table in database.Value.GetTables())
					yield return table.GetName();
			}
		}
	}
}
