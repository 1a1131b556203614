using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows;
using Codabix;
using Codabix.Configuration;
using Codabix.Security;

namespace BackupDialogs
{
/// <summary>
/// The project settings as the property grid of <see cref="ProjectSettingsWindow"/> shows them; each change is written to the
/// settings and raises <see cref="SettingsChanged"/>. The access security and the HTTP bindings are edited in their own
/// windows (<see cref="AccessSecurityWindow"/>, <see cref="HttpBindingsWindow"/>).
/// </summary>
internal sealed class ProjectSettingsModel
{
	private const string GeneralCategory = "General";
	private const string DatabaseCategory = "Database";
	private const string SqlServerCategory = "SQL Server";
	private const string WebServerCategory = "Web Server";

	private readonly CodabixProjectSettings settings;
	private Window? owner;

	public ProjectSettingsModel(CodabixProjectSettings settings) => this.settings = settings;

	public event EventHandler? SettingsChanged;

	/// <summary>Sets the window that owns the editor windows.</summary>
	public void SetOwner(Window owner) => this.owner = owner;

	[Category(GeneralCategory), DisplayName("Project name")]
	public string ProjectName { get => this.settings.ProjectName; set => this.Set(() => this.settings.ProjectName = value); }

	[Category(GeneralCategory), DisplayName("Log level")]
	public CodabixLogLevel LogLevel { get => this.settings.LogLevel; set => this.Set(() => this.settings.LogLevel = value); }

	[Category(GeneralCategory), DisplayName("Log file retention (days)")]
	public int? LogFileRetentionDays { get => this.settings.LogFileRetentionDays; set => this.Set(() => this.settings.LogFileRetentionDays = value); }

	[Category(GeneralCategory), DisplayName("Access security"), Editor(typeof(AccessSecurityEditor), typeof(UITypeEditor)), TypeConverter(typeof(EditorTextConverter))]
	public CodabixAccessSecurity AccessSecurity { get => this.settings.AccessSecurity; set => this.Set(() => this.settings.AccessSecurity = value); }

	[Category(DatabaseCategory), DisplayName("Database mode")]
	public CodabixDatabaseMode DatabaseMode { get => this.settings.DatabaseMode; set => this.Set(() => this.settings.DatabaseMode = value); }

	[Category(DatabaseCategory), DisplayName("History value mode")]
	public CodabixHistoryValueMode HistoryValueMode { get => this.settings.HistoryValueMode; set => this.Set(() => this.settings.HistoryValueMode = value); }

	[Category(SqlServerCategory), DisplayName("Hostname")]
	public string SqlHostname { get => this.settings.SqlHostname; set => this.Set(() => this.settings.SqlHostname = value); }

	[Category(SqlServerCategory), DisplayName("Port")]
	public int? SqlPort { get => this.settings.SqlPort; set => this.Set(() => this.settings.SqlPort = value); }

	[Category(SqlServerCategory), DisplayName("Use SSL")]
	public bool SqlUseSsl { get => this.settings.SqlUseSsl; set => this.Set(() => this.settings.SqlUseSsl = value); }

	[Category(SqlServerCategory), DisplayName("Username")]
	public string SqlUsername { get => this.settings.SqlUsername; set => this.Set(() => this.settings.SqlUsername = value); }

	[Category(SqlServerCategory), DisplayName("Password"), PasswordPropertyText(true)]
	public string SqlPassword { get => this.settings.SqlPassword; set => this.Set(() => this.settings.SqlPassword = value); }

	[Category(SqlServerCategory), DisplayName("Database name")]
	public string SqlDatabaseName { get => this.settings.SqlDatabaseName; set => this.Set(() => this.settings.SqlDatabaseName = value); }

	[Category(SqlServerCategory), DisplayName("History database name")]
	public string SqlHistoryDatabaseName { get => this.settings.SqlHistoryDatabaseName; set => this.Set(() => this.settings.SqlHistoryDatabaseName = value); }

	[Category(WebServerCategory), DisplayName("Web server")]
	public CodabixWebServerMode WebServerMode { get => this.settings.WebServerMode; set => this.Set(() => this.settings.WebServerMode = value); }

	[Category(WebServerCategory), DisplayName("HTTP port")]
	public int? HttpPort { get => this.settings.HttpPort; set => this.Set(() => this.settings.HttpPort = value); }

	[Category(WebServerCategory), DisplayName("HTTP bindings"), Editor(typeof(HttpBindingsEditor), typeof(UITypeEditor)), TypeConverter(typeof(EditorTextConverter))]
	public CodabixHttpBindingSettings HttpBindingSettings { get => this.settings.HttpBindingSettings; set => this.Set(() => this.settings.HttpBindingSettings = value); }

	[Category(WebServerCategory), DisplayName("Serve web files")]
	public bool ServeStaticWebfiles { get => this.settings.ServeStaticWebfiles; set => this.Set(() => this.settings.ServeStaticWebfiles = value); }

	private void Set(Action apply)
	{
		apply();
		this.SettingsChanged?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>Shows "(...)" for a value edited in its own window.</summary>
	private sealed class EditorTextConverter : TypeConverter
	{
		public override object? ConvertTo(ITypeDescriptorContext? context, System.Globalization.CultureInfo? culture, object? value, Type destinationType) =>
			destinationType == typeof(string) ? "(...)" : base.ConvertTo(context, culture, value, destinationType);
	}

	private sealed class AccessSecurityEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext? context) => UITypeEditorEditStyle.Modal;

		public override object? EditValue(ITypeDescriptorContext? context, IServiceProvider provider, object? value)
		{
			var model = (ProjectSettingsModel)context!.Instance!;
			var window = new AccessSecurityWindow(model.owner!, (CodabixAccessSecurity)value!);
			return window.ShowDialog() == true ? window.BuildSecurity() : value;
		}
	}

	private sealed class HttpBindingsEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext? context) => UITypeEditorEditStyle.Modal;

		public override object? EditValue(ITypeDescriptorContext? context, IServiceProvider provider, object? value)
		{
			var model = (ProjectSettingsModel)context!.Instance!;
			var window = new HttpBindingsWindow(model.owner!, model.WebServerMode, (CodabixHttpBindingSettings)value!);
			return window.ShowDialog() == true ? window.GetSettings() : value;
		}
	}
}
}
