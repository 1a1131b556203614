/*
 * Holds an entity's current status (code, text, category, severity, details) as entity values,
 * plus the path of a report file used when the status is logged. Every Update/UpdateAsync overload
 * narrows to the five-argument form, filling in the missing pieces: category from the code's sign,
 * severity from the category, and empty details. The five-argument form compares the new values
 * with the stored ones, and only on a difference does it take the service write lock, store and
 * save them, and raise Changed. It then logs the status through the shared static logger whether
 * anything changed or not. Load and save both make sure a Report path is stored.
 */
using Codabix.EntityModel.Schema;
using Codabix.IO;
using Codabix.Logging;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Codabix.EntityModel
{
	/// <summary>
	/// Represents the status of an entity. 
	/// </summary>
	[CodabixEntity(Name = "Status", KeyType = CodabixEntityKeyType.Name)]
	public abstract class CodabixEntityStatus : CodabixEntityObject
	{
		#region constructors/destructors
		#endregion

		#region public events

		//============================================================
		// Changed

		public event EventHandler Changed;
		#endregion

		#region public types

		//============================================================
		// Arguments

		/// <summary>
		/// Texts passed along with a status (e.g. as name of a channel worker).
		/// </summary>
		public static class Arguments
		{
			public const string ChannelStatusSimulation = "Simulation";
		}
		#endregion

		#region public properties

		//============================================================
		// CodabixEntityStatusLogger

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static volatile CodabixLogger p_statusLogger;
		/// <summary>
		/// Static, so one logger serves every status instance; the backing field is volatile so a
		/// logger set on one thread is seen by readers on others. When it is null, LogStatus logs
		/// nothing.
		/// </summary>
		public static CodabixLogger CodabixEntityStatusLogger
		{
			get { return p_statusLogger; }
			set { p_statusLogger = value; }
		}

		//============================================================
		// Category

		[CodabixEntity(Description = "The category of the status.",
					   DefaultValue = CodabixEntityStatusCategory.Information)]
		public CodabixEntityStatusCategory Category
		{
			get { return GetValue<CodabixEntityStatusCategory>("Category", CodabixEntityStatusCategory.Debug); }
			private set { SetValue("Category", value); }
		}

		//============================================================
		// Code

		[CodabixEntity(Description = "The code of the status.", DefaultValue = 0)]
		[CodabixEntityHistory(Options = CodabixNodeHistoryOptions.Inactive)]
		public int Code
		{
			get { return GetValue("Code", 0); }
			private set { SetValue("Code", value); }
		}

		//============================================================
		// Details

		[CodabixEntity(Description = "Additional information about the status.",
					   DefaultValue = "")]
		[CodabixEntityHistory(Options = CodabixNodeHistoryOptions.Inactive)]
		public string Details
		{
			get { return GetValue("Details", string.Empty); }
			private set { SetValue("Details", value); }
		}

		//============================================================
		// Report

		[CodabixEntity(Description = "The log file used for status record reporting.")]
		[CodabixEntityNodeType(CodabixNodeType.File)]
		public string Report
		{
			get { return GetReportFilePath(); }
		}

		//============================================================
		// Severity

		[CodabixEntity(Description = "The severity of the status.",
					   DefaultValue = CodabixEntityStatusSeverity.Moderate)]
		public CodabixEntityStatusSeverity Severity
		{
			get { return GetValue("Severity", CodabixEntityStatusSeverity.Moderate); }
			private set { SetValue("Severity", value); }
		}

		//============================================================
		// Text

		[CodabixEntity(Description = "The text of the status.",
					   DefaultValue = "")]
		[CodabixEntityHistory(Options = CodabixNodeHistoryOptions.Inactive)]
		public string Text
		{
			get { return GetValue("Text", string.Empty); }
			private set { SetValue("Text", value); }
		}

		#endregion

		#region public methods

		//============================================================
		// ToString

		public override string ToString()
		{
			return string.Format("Category = {0}, Severity = {1}, Code = {2}, Text = {3}, Details = {4}",
				Category,
				Severity,
				Code,
				Text ?? "<null>",
				Details ?? "<null>");
		}

		//============================================================
		// Update

		public void Update(int code)
		{
			// Goes through Update(int, string), so a negative code still becomes an Error status
			// with empty text.
			Update(code, string.Empty);
		}

		//............................................................
		public void Update(CodabixEntityStatusType code, string text) => this.Update((int)code, text);

		public void Update(int code, string text)
		{
			// The sign of the code alone picks the category: for example -3 gives Error and 0 or
			// 100 gives Information.
			CodabixEntityStatusCategory category = code < 0 ? CodabixEntityStatusCategory.Error : CodabixEntityStatusCategory.Information;

			Update(code, text, category);
		}

		//............................................................
		// Update with named arguments: Update(message: ...), Update(progress: 100, message: ...),
		// Update(percentCompleted: 100, message: ...); the progress is the code (negative for an error).
		public void Update(string message = null, int? progress = null, int? percentCompleted = null)
		{
			// A progress value wins over percentCompleted, and 0 is used when neither is given;
			// for example Update(percentCompleted: 50, message: "x") becomes Update(50, "x"),
			// while Update(progress: -1) gives an Error with empty text.
			Update(progress ?? percentCompleted ?? 0, message ?? string.Empty);
		}

		//............................................................
		public void Update(int code, string text, CodabixEntityStatusCategory category)
		{
			// Categories whose enum value is above Warning map to High; Warning itself and
			// anything below it map to Moderate.
			CodabixEntityStatusSeverity severity = category > CodabixEntityStatusCategory.Warning ? CodabixEntityStatusSeverity.High : CodabixEntityStatusSeverity.Moderate;

			Update(code, text, category, severity);
		}

		//............................................................
		public void Update(int code, string text, CodabixEntityStatusCategory category, CodabixEntityStatusSeverity severity)
		{
			Update(code, text, category, severity, string.Empty);
		}

		//............................................................
		public void Update(int code, string text, CodabixEntityStatusCategory category, CodabixEntityStatusSeverity severity, string details)
		{
			// All five values are compared; if none differ, nothing is stored and Changed is not
			// raised, but the status is still logged below.
			if (IsStatusChanged(code, text, category, severity, details))
			{
				// The write lock is held only while the values are set and saved.
				using (Binding.Service.LockWrite())
				{
					UpdateCore(code, text, category, severity, details);
				}
				// Raised after the lock is released, so handlers do not run while the write lock
				// is held.
				OnChanged(EventArgs.Empty);
			}
			// Runs on every call, so repeating an unchanged status logs it again.
			LogStatus();
		}

		//............................................................
		public Task UpdateAsync(int code, string text)
		{
			// Same sign rule as the synchronous overload: a negative code gives Error, otherwise
			// Information.
			CodabixEntityStatusCategory category = code < 0 ? CodabixEntityStatusCategory.Error : CodabixEntityStatusCategory.Information;

			return UpdateAsync(code, text, category);
		}

		//............................................................
		public Task UpdateAsync(int code, string text, CodabixEntityStatusCategory category)
		{
			// Same mapping as the synchronous overload: a category above Warning gives High,
			// otherwise Moderate.
			CodabixEntityStatusSeverity severity = category > CodabixEntityStatusCategory.Warning ? CodabixEntityStatusSeverity.High : CodabixEntityStatusSeverity.Moderate;

			return UpdateAsync(code, text, category, severity);
		}

		//............................................................
		public Task UpdateAsync(int code, string text, CodabixEntityStatusCategory category, CodabixEntityStatusSeverity severity)
		{
			return UpdateAsync(code, text, category, severity, string.Empty);
		}

		//............................................................
		public async Task UpdateAsync(int code, string text, CodabixEntityStatusCategory category, CodabixEntityStatusSeverity severity, string details)
		{
			// Mirrors the synchronous Update, but waits for the write lock asynchronously instead
			// of blocking.
			if (IsStatusChanged(code, text, category, severity, details))
			{
				using (ICodabixNodeLock nodeLock = await Binding.Service.LockWriteAsync())
				{
					UpdateCore(code, text, category, severity, details);
				}
				OnChanged(EventArgs.Empty);
			}
			LogStatus();
		}
		#endregion

		#region protected methods

		//============================================================
		// Name

		protected string Name => EntityName;

		//============================================================
		// GetReportFileName

		protected virtual string GetReportFileName()
		{
			// Used only when no Report path is stored, as the file name inside the temporary
			// process directory.
			return Name + ".txt";
		}

		//............................................................
		// GetReportFilePath

		protected virtual string GetReportFilePath()
		{
			// A stored Report value takes precedence over the computed default.
			string path = GetValue<string>("Report", string.Empty);

			if (string.IsNullOrEmpty(path))
			{
				// The directory and the cleaned file name are joined by plain string
				// concatenation, with no separator added; a status named Main gives
				// TemporaryProcessDirectory + "Main.txt".
				path = IOEnvironment.TemporaryProcessDirectory + CodabixPath.ReplaceInvalidFileCharacters(GetReportFileName(), '_');
			}
			return path;
		}

		//============================================================
		// LoadCore

		protected override void LoadCore(CodabixEntityLoadSettings settings)
		{
			base.LoadCore(settings);
			// After the stored values are loaded, a missing Report path is filled with the
			// computed default.
			SetReportIfEmpty();
		}

		//============================================================
		// OnChanged

		protected virtual void OnChanged(EventArgs e)
		{
			Changed?.Invoke(this, e);
		}

		//============================================================
		// SaveCore

		protected override void SaveCore(CodabixEntitySaveSettings settings)
		{
			// Done before the base save so the Report value is written along with the other
			// values.
			SetReportIfEmpty();

			base.SaveCore(settings);
		}
		#endregion

		#region private methods

		//============================================================
		// SetReportIfEmpty

		private void SetReportIfEmpty()
		{
			if (string.IsNullOrEmpty(GetValue<string>("Report", string.Empty)))
			{
				// Stores the computed path, so later reads of Report return this value rather than
				// computing it again.
				SetValue("Report", GetReportFilePath());
			}
		}

		//============================================================
		// IsStatusChanged

		private bool IsStatusChanged(int code, string text, CodabixEntityStatusCategory category, CodabixEntityStatusSeverity severity, string details)
		{
			// Compared through the property getters, so the stored values (or their defaults) are
			// what the new values are checked against.
			return Code != code
				|| Text != text
				|| Category != category
				|| Severity != severity
				|| Details != details;
		}

		//............................................................
		// UpdateCore

		private void UpdateCore(int code, string text, CodabixEntityStatusCategory category, CodabixEntityStatusSeverity severity, string details)
		{
			Code = code;

			// Null text and details are stored as empty strings.
			Text = text ?? string.Empty;
			Category = category;

			Severity = severity;
			Details = details ?? string.Empty;

			CodabixEntitySaveSettings settings = new CodabixEntitySaveSettings
			{
				Options = CodabixEntitySaveOptions.UpdateIfExists | CodabixEntitySaveOptions.Recursive | CodabixEntitySaveOptions.IncludeModified
			};
			// Save failures accepted by CanCatch are ignored, so the new values stay set in memory
			// and the caller still gets Changed and the log entry.
			try
			{
				Save(settings);
			}
			catch (Exception e) when (Lorvirix.ExceptionExtensions.CanCatch(e))
			{
			}
		}

		//............................................................
		// LogStatus

		private void LogStatus()
		{
			CodabixRuntimeLogCategory category;
			// Maps the status category to a log category; Information and any category not listed
			// fall back to Info.
			switch (Category)
			{
				default: category = CodabixRuntimeLogCategory.Info; break;

				case CodabixEntityStatusCategory.Error: category = CodabixRuntimeLogCategory.Error; break;
				case CodabixEntityStatusCategory.Warning: category = CodabixRuntimeLogCategory.Warning; break;

				case CodabixEntityStatusCategory.Debug: category = CodabixRuntimeLogCategory.Debug; break;
			}
			// Read once here, so the lambda passed to the logger returns the path as it is at
			// logging time.
			string report = Report;

			CodabixEntityStatusLogger?.Log(category, ToString(), null, () => report);
		}
		#endregion
	}
}
