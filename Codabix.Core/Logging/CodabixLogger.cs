/*
 * Writes log messages to one fixed file, to a file chosen per message by a callback, or to the
 * console, and drops messages below a minimum category taken from the project settings or an
 * override. Callers add messages to a shared queue under a lock and signal a semaphore. A single
 * background thread, started by Start, drains the queue in batches, groups the messages by target
 * file and writes them; a fixed file stays open between batches. A file that grows past 10 MiB is
 * renamed aside, a notice file is written and old files are cleaned up. Dispose queues an abort
 * token, joins the thread and releases any waiters still queued.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using Codabix.Configuration;
using Codabix.Security;
using Codabix.IO;
using Codabix.Threading;
using Lorvirix;


namespace Codabix.Logging;


public partial class CodabixLogger : ICodabixRuntimeLogListener, IDisposable
{
	public CodabixLogger(string fileName, bool applyAccessSecurity, bool formatLog = true, bool rotateLogFile = true,
		bool handleRuntimeLog = false, bool logLogCategory = true, CodabixLogLevel? overrideLogLevel = null)
	{
		// Rotation is checked against the formatted, line-based output, so a call with formatLog
		// false must also pass rotateLogFile false or it throws here.
		if (!formatLog && rotateLogFile)
		{
			throw new ArgumentException($"Log file rotation requires {nameof(formatLog)}={true}, but was {formatLog}");
		}

		var projectSettings = CodabixProjectSettings.Instance;
		// An explicit override takes precedence over the project-wide level.
		var logLevel = overrideLogLevel ?? projectSettings.LogLevel;

		// When the level is Disabled, isEnabled stays false, so CanLog rejects every category and
		// Start never creates the thread.
		if (logLevel != CodabixLogLevel.Disabled)
		{
			this.isEnabled = true;
			// Any level other than the four listed and Disabled falls back to Debug, which lets
			// every category through.
			var requiredLogCategory = logLevel switch
			{
				CodabixLogLevel.Debug => CodabixRuntimeLogCategory.Debug,
				CodabixLogLevel.Info => CodabixRuntimeLogCategory.Info,
				CodabixLogLevel.Warning => CodabixRuntimeLogCategory.Warning,
				CodabixLogLevel.Error => CodabixRuntimeLogCategory.Error,
				_ => CodabixRuntimeLogCategory.Debug,
			};
			this.minimumLogCategory = requiredLogCategory;
		}

		this.retentionDays = projectSettings.LogFileRetentionDays;

		this.fileName = fileName;
		this.applyAccessSecurity = applyAccessSecurity;
		this.formatLog = formatLog;
		this.rotateLogFile = rotateLogFile;
		this.includeLogCategory = logLogCategory;
		this.handleRuntimeLog = handleRuntimeLog;
	}

	/// <summary>
	/// A logger of the console, without a log file: messages go to the standard output when <paramref name="enableConsoleMessage"/>,
	/// errors (Error, Critical) to the standard error when <paramref name="enableConsoleError"/>. With <paramref name="enableCache"/> they
	/// are queued and written by the logger's thread (see <see cref="Start"/>), else at once. A console program shows no popup
	/// and reports no error to the process: <paramref name="enablePopupError"/> and <paramref name="enableProcessError"/> do nothing.
	/// </summary>
	public CodabixLogger(bool enableCache, bool enableConsoleMessage, bool enableConsoleError, bool enablePopupError, bool enableProcessError)
		: this(null!, false, rotateLogFile: false)
	{
		// A non-null console tuple puts the logger in console mode; WriteMessageToLog and the
		// logger thread check it before any file handling, so the null file name is never opened.
		this.console = (enableCache, enableConsoleMessage, enableConsoleError);
	}

	/// <summary>
	/// Converts to local time and formats with microsecond precision and the UTC offset; the
	/// invariant culture keeps the output independent of the machine's regional settings.
	/// </summary>
	public static string FormatDateTimeForLogging(DateTime dateTime)
	{
		var dateTimeOffset = new DateTimeOffset(dateTime).ToLocalTime();
		var offsetFormattedSuffix = (dateTimeOffset.Offset.Minutes == 0) ? "" : @":mm";
		var formatted = dateTimeOffset.ToString(@"yyyy-MM-dd HH:mm:ss.ffffff zzz" + offsetFormattedSuffix,
			CultureInfo.InvariantCulture);
		return formatted;
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}

	public void Start()
	{
		// With logging disabled no thread is created and the runtime log listener is not
		// registered.
		if (!this.isEnabled)
		{
			return;
		}

		// A second call does nothing once the thread exists.
		if (this.thread != null)
		{
			return;
		}

		this.thread = CodabixTaskFactory.CreateThread(this.LoggerThread);
		this.thread.Start();

		if (this.handleRuntimeLog)
		{
			// The listener is registered only after the thread is running, so forwarded runtime
			// messages have a consumer.
			CodabixRuntimeLog.AddLogListener(this);
		}
	}

	public void Log(CodabixRuntimeLogCategory category, string message, DateTime? logDate = null,
		Func<string>? fileNameGetter = null)
	{
		var nonNullLogDate = logDate ?? DateTime.UtcNow;
		this.WriteMessageToLog(category, message, nonNullLogDate, fileNameGetter);
	}

	/// <summary>
	/// Blocks until the logger thread has handled this message or 30 seconds have passed. If the
	/// wait times out, the callback may still fire later; the lock and the everythingLogged flag
	/// make such a late call skip Release on the already disposed semaphore.
	/// </summary>
	public void LogAndWait(CodabixRuntimeLogCategory category, string message, DateTime? logDate = null)
	{
		var syncObj = new object();
		var everythingLogged = false;
		var semaphore = new SemaphoreSlim(0);
		try
		{
			var nonNullLogDate = logDate ?? DateTime.UtcNow;
			this.WriteMessageToLog(category, message, nonNullLogDate, null, () =>
			{
				lock (syncObj)
				{
					if (!everythingLogged)
					{
						semaphore.Release();
					}
				}
			});
			semaphore.Wait(30 * 1000);
		}
		finally
		{
			lock (syncObj)
			{
				everythingLogged = true;
				semaphore.Dispose();
			}
		}
	}

	public bool CanLog(CodabixRuntimeLogCategory category)
	{
		// minimumLogCategory is compared by enum order, so a minimum of Warning also admits Error
		// and any higher category.
		return this.isEnabled && category >= this.minimumLogCategory;
	}

	void ICodabixRuntimeLogListener.Log(string text, CodabixRuntimeLogCategory category, DateTime logDate)
	{
		this.Log(category, text, logDate);
	}

	private void WriteMessageToLog(CodabixRuntimeLogCategory category, string message, DateTime logDate,
		Func<string>? fileNameGetter, Action? logCompletedCallback = null)
	{
		// Rejected messages still invoke the callback so that LogAndWait returns at once.
		if (!this.CanLog(category))
		{
			logCompletedCallback?.Invoke();
			return;
		}

		// Uncached console output is written on the calling thread and never touches the queue.
		if (this.console is { Cache: false })
		{
			this.WriteToConsole(category, message, logDate);
			logCompletedCallback?.Invoke();
			return;
		}

		// The getter is required exactly when there is neither a fixed file nor a console.
		// Supplying one to a fixed-file or console logger also throws.
		var isDynamicFile = this.fileName == null && this.console == null;
		if (isDynamicFile == (fileNameGetter == null))
		{
			throw new ArgumentException(
				$"Expected '{nameof(fileNameGetter)}' != null, when '{nameof(this.fileName)}' == null");
		}

		lock (this.messageQueueSyncObj)
		{
			// After the logger thread has ended, nothing is queued any more; the callback is
			// invoked so no waiter hangs.
			if (this.aborted)
			{
				logCompletedCallback?.Invoke();
				return;
			}

			var item = new QueueItem
			{
				Time = logDate,
				Message = message,
				Category = category,
				LogFileNameGetter = fileNameGetter,
				LogCompletedCallback = logCompletedCallback,
			};

			this.messageQueue.Enqueue(item);

			// The semaphore count is kept at most 1: one signal is enough because the thread
			// drains the whole queue on each wake-up.
			if (this.messageQueueSignal.CurrentCount == 0)
			{
				this.messageQueueSignal.Release();
			}
		}
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			// A disabled logger has no thread and no listener to undo.
			if (!this.isEnabled)
			{
				return;
			}

			if (this.handleRuntimeLog)
			{
				CodabixRuntimeLog.RemoveLogListener(this);
			}

			// The abort token is queued behind all pending messages, so those are still written
			// before the thread stops.
			this.messageQueue.Enqueue(new QueueItem
			{
				Abort = true
			});
			lock (this.messageQueueSyncObj)
			{
				// No signal is needed once the thread has already set aborted and is finishing.
				if (!this.aborted && this.messageQueueSignal.CurrentCount == 0)
				{
					this.messageQueueSignal.Release();
				}
			}

			// Waits until the queue has been written and the file closed; thread is null when
			// Start was never called.
			this.thread?.Join();

			// Disposed only after the thread has stopped, because the thread waits on this
			// semaphore.
			this.messageQueueSignal.Dispose();
		}
	}

	/// <summary>
	/// Body of the background thread. Each wake-up moves every queued item into lockedMessages,
	/// sorts them into per-file lists (one list under the fixed file name, or lists keyed by each
	/// getter's result), then writes each list in order. The open file is held in
	/// logStreamAndFileInfo across batches for a fixed file, and closed after each group when files
	/// are chosen per message.
	/// </summary>
	private void LoggerThread()
	{
		(StreamWriter writer, FileStream stream, string path)? logStreamAndFileInfo = null;
		try
		{
			var lockedMessages = new List<QueueItem>();
			var abort = false;
			while (!abort)
			{
				this.messageQueueSignal.Wait();

				lockedMessages.Clear();

				while (this.messageQueue.TryDequeue(out var message))
				{
					lockedMessages.Add(message);
				}

				var messagesByLogFile = new Dictionary<string, List<QueueItem>>();

				List<QueueItem>? logFileMessages = null;

				if (this.fileName != null)
				{
					logFileMessages = new List<QueueItem>();
					// Pre-seeding the single list makes every message of a fixed-file logger go to
					// it without calling any getter.
					messagesByLogFile.Add(this.fileName, logFileMessages);
				}

				foreach (var message in lockedMessages)
				{
					if (message.Abort)
					{
						// Items after the abort token in the same batch are still processed; the
						// loop ends after this batch.
						abort = true;
						continue;
					}

					if (this.console != null)
					{
						this.WriteToConsole(message.Category, message.Message, message.Time);
						message.LogCompletedCallback?.Invoke();
						continue;
					}

					var messages = logFileMessages;
					if (messages == null)
					{
						string logFileName;
						try
						{
							// If the getter throws, the message is dropped and not written.
							logFileName = message.LogFileNameGetter!();
						}
						catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
						{
							continue;
						}

						if (!messagesByLogFile.TryGetValue(logFileName, out messages))
						{
							messages = new List<QueueItem>();
							messagesByLogFile.Add(logFileName, messages);
						}
					}

					messages.Add(message);
				}

				foreach (var group in messagesByLogFile)
				{
					var writingNotPossible = false;
					for (var i = 0; i < group.Value.Count; i++)
					{
						var message = group.Value[i];

						try
						{
							// Once opening failed for this group, the remaining messages are
							// skipped, but the finally block still invokes their callbacks.
							if (writingNotPossible)
							{
								continue;
							}

							if (logStreamAndFileInfo == null)
							{
								try
								{
									logStreamAndFileInfo = this.OpenLogFile(group.Key);
								}
								catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
								{
									writingNotPossible = true;
									continue;
								}
							}

							try
							{
								if (this.formatLog)
								{
									logStreamAndFileInfo.Value.writer.WriteLine(
										FormatDateTimeForLogging(message.Time) +
										" " +
										(this.includeLogCategory ? $"[{message.Category}]" : "") +
										message.Message.Replace("\n", "\r\n"));
								}
								else
								{
									logStreamAndFileInfo.Value.writer.Write(message.Message);
								}

								if (message.LogCompletedCallback != null || i == group.Value.Count - 1)
								{
									// Flushes when someone waits for this message or when the
									// group ends.
									logStreamAndFileInfo.Value.writer.Flush();
								}
							}
							catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
							{
								// After a write error the file is closed, so the next message
								// reopens it from scratch.
								this.CloseLogFile(ref logStreamAndFileInfo);
								continue;
							}

							// Only a file over 10 MiB that UpdateLoggerConsistency actually
							// renamed leads to closing, the notice and the cleanup. The next
							// message then opens a new, empty file under the original path.
							if (logStreamAndFileInfo != null && this.rotateLogFile &&
							    logStreamAndFileInfo.Value.stream.Length > logFileRotationTriggerSize &&
							    this.UpdateLoggerConsistency(logStreamAndFileInfo.Value, out var rotatedFilename))
							{
								var logFileName = logStreamAndFileInfo.Value.path;
								this.CloseLogFile(ref logStreamAndFileInfo);
								this.CreateSeriousNotice(rotatedFilename);
								this.CreateOldLogFilesCleanupTask(logFileName);
							}

							if (logStreamAndFileInfo != null)
							{
								var failDetectedLogfile = false;
								try
								{
									failDetectedLogfile = System.IO.File.Exists(logStreamAndFileInfo.Value.path);
								}
								catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
								{
									// ignored
								}

								// If the file has vanished from its path, or the check failed, it
								// is closed so that the next message recreates it instead of
								// writing to the moved or deleted file.
								if (!failDetectedLogfile)
								{
									this.CloseLogFile(ref logStreamAndFileInfo);
								}
							}
						}
						finally
						{
							message.LogCompletedCallback?.Invoke();
						}
					}

					// Per-message files are closed after each group, so the next group can open a
					// different path.
					if (this.fileName == null && logStreamAndFileInfo != null)
					{
						this.CloseLogFile(ref logStreamAndFileInfo);
					}
					else if (this.fileName != null && writingNotPossible)
					{
						// After an open failure on the fixed file, the thread pauses 100 ms before
						// its next batch.
						Thread.Sleep(100);
					}
				}
			}
		}
		catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
		{
			// ignored
		}
		finally
		{
			if (logStreamAndFileInfo != null)
			{
				this.CloseLogFile(ref logStreamAndFileInfo);
			}

			// After the Abort token is dequeued, it can still happen that someone tries to wait on the log.
			// This is a bad idea anyway, since the logger thread is aborted, but now we make sure they get free-d.
			lock (this.messageQueueSyncObj)
			{
				// Setting aborted under the lock stops WriteMessageToLog from queuing more items.
				// Every item already queued then gets its callback invoked without being written.
				this.aborted = true;
				while (this.messageQueueSignal.Wait(0))
				{
					while (this.messageQueue.TryDequeue(out var message))
					{
						message.LogCompletedCallback?.Invoke();
					}
				}
			}
		}
	}

	/// <summary>
	/// Renames the open log file to a free name that keeps the directory and extension and adds a
	/// UTC timestamp and a counter n from 0 to 9999. It returns true with the new name only when
	/// the move succeeded. Any catchable error, including finding all 10000 names taken, gives
	/// false.
	/// </summary>
	private bool UpdateLoggerConsistency((StreamWriter writer, FileStream stream, string path) file,
		[MaybeNullWhen(false)] out string rotateToFilename)
	{
		string? rotatedTo = null;
		var fileInfo = new FileInfo(file.path);

		try
		{
			// The length is read again from disk rather than taken from the stream.
			fileInfo.Refresh();

			var context = this.applyAccessSecurity
				? CodabixPath.VerifyReadWriteAccess(fileInfo.DirectoryName!)
				: CodabixFileAccessContext.Empty;

			var result = context.RunImpersonated(() =>
			{
				var rotatingLogEnabled = fileInfo.Length > logFileRotationTriggerSize;
				if (!rotatingLogEnabled)
				{
					return false;
				}

				const int logFileRotationMaxCount = 10000;
				var timestamp = $"{DateTime.UtcNow:yyyyMMddHHmmssffff}";
				var extension = Path.GetExtension(file.path);
				for (var n = 0; n < logFileRotationMaxCount; ++n)
				{
					var name = "" + Path.GetFileNameWithoutExtension(file.path) +
					           $"-{timestamp}-{n}" +
					           (string.IsNullOrEmpty(extension) ? "" : ".") + extension;
					var rotatedFilename = Path.Combine(Path.GetDirectoryName(file.path)!, name);

					if (File.Exists(rotatedFilename))
					{
						continue;
					}

					// The writer is closed before the move because the file is still open for
					// appending.
					file.writer.Close();
					File.Move(file.path, rotatedFilename);
					rotatedTo = rotatedFilename;
					return true;
				}

				throw new IOException(
					$"Error opening rotated log file for '{file.path}' (already existing) ({logFileRotationMaxCount})");
			});

			rotateToFilename = rotatedTo!;
			return result;
		}
		catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
		{
			rotateToFilename = null;
			return false;
		}
	}

	private (StreamWriter writer, FileStream stream, string path) OpenLogFile(string file)
	{
		// A full path is used so that the later File.Exists and rename checks refer to the same
		// file.
		file = Path.GetFullPath(file);

		var context = this.applyAccessSecurity
			? CodabixPath.VerifyReadWriteAccess(file)
			: CodabixFileAccessContext.Empty;

		return context.RunImpersonated(() =>
		{
			// Append mode creates a missing file and otherwise continues at its end;
			// FileShare.Read lets other processes read the log while it is open.
			var fs = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.Read);
			var writer = new StreamWriter(fs)
			{
				AutoFlush = true,
			};

			return (writer, fs, file);
		});
	}

	/// <summary>
	/// Closing the writer also closes its FileStream. Errors are swallowed, and the tuple is always
	/// set to null so callers see it as closed.
	/// </summary>
	private void CloseLogFile([DisallowNull] ref (StreamWriter writer, FileStream stream, string path)? log)
	{
		if (!log.HasValue)
		{
			throw new ArgumentNullException(nameof(log));
		}

		try
		{
			log.Value.writer.Close();
		}
		catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
		{
			// ignored
		}

		log = null;
	}

	private void CreateOldLogFilesCleanupTask(string file)
	{
		// Without a retention setting, old files are never deleted.
		int? retentionDays = this.retentionDays;
		if (!retentionDays.HasValue)
		{
			return;
		}

		try
		{
			// A retention of zero or less is raised to one day.
			var daysToKeepMax = Math.Max(1, this.retentionDays!.Value);
			var filenameWithoutExtension = Path.GetFileNameWithoutExtension(file);
			var dir = new FileInfo(file).Directory!;
			var context = this.applyAccessSecurity
				? CodabixPath.VerifyReadWriteAccess(dir.FullName)
				: CodabixFileAccessContext.Empty;
			// Runs on the logger thread, directly after a rotation; IsOurLogFile decides, for each
			// file in the directory, from the base name and the day count whether it is deleted.
			context.RunImpersonated(() =>
			{
				{
					var logDirFiles = Directory.GetFiles(dir.FullName);
					foreach (var path in logDirFiles)
					{
						var fileInfo = new FileInfo(path);
						var candidateFilenameWithoutExtension = Path.GetFileNameWithoutExtension(fileInfo.Name);
						if (IsOurLogFile(fileInfo, candidateFilenameWithoutExtension, filenameWithoutExtension,
							    daysToKeepMax))
						{
							fileInfo.Delete();
						}
					}
				}
			});
		}
		catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
		{
			// A log cleanup error is probably not really worth reporting
		}
	}

	/// <summary>
	/// Writes a text note next to the rotated file, named after its base name with
	/// ".seriousnotice.txt". A below-normal-priority thread polls every 10 ms for up to about one
	/// second while the note does not exist, then creates or overwrites it.
	/// </summary>
	private void CreateSeriousNotice(string file)
	{
		file = Path.GetFullPath(file);
		var fileInfo = new FileInfo(file);
		var noticeFile = new FileInfo(Path.Combine(fileInfo.DirectoryName!,
			Path.GetFileNameWithoutExtension(fileInfo.Name) + ".seriousnotice.txt"));
		var thread = CodabixTaskFactory.CreateThread(() =>
		{
			var timeoutMs = 1000;

			while (!noticeFile.Exists)
			{
				System.Threading.Thread.Sleep(10);
				timeoutMs -= 10;

				if (timeoutMs <= 0)
				{
					break;
				}

				noticeFile.Refresh();
			}

			using var streamWriter = noticeFile.CreateText();
			streamWriter.Write($@"
This file was created, because the program had to abort the log file '{file}', which
reached rotation file size {CodabixLogger.formattedLogFileRotationSize}.

This indicates that a lot of log information (receiving/sending RJMP-messages)
were logged, probably indicating a bug or incompatibility of RJMP protocol layer.
");
		});

		thread.Priority = ThreadPriority.BelowNormal;
		thread.Start();
	}

	/// <summary>
	/// Only called in console mode. Error and higher categories go to standard error when Errors is
	/// set; everything else goes to standard output when Messages is set; anything else is dropped.
	/// </summary>
	private void WriteToConsole(CodabixRuntimeLogCategory category, string message, DateTime time)
	{
		var isError = category >= CodabixRuntimeLogCategory.Error;
		if (isError ? this.console!.Value.Errors : this.console!.Value.Messages)
			(isError ? Console.Error : Console.Out).WriteLine(FormatDateTimeForLogging(time) + " " + (this.includeLogCategory ? $"[{category}]" : "") + message);
	}

	/// <summary>
	/// 10 * 1024 * 1024 = 10,485,760 bytes; the file is rotated only when its length exceeds this.
	/// </summary>
	private const long logFileRotationTriggerSize = 10 * 1024 * 1024;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly bool isEnabled;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly CodabixRuntimeLogCategory minimumLogCategory;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly int? retentionDays;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly string? fileName;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly bool applyAccessSecurity;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly bool formatLog;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly bool rotateLogFile;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly bool includeLogCategory;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly (bool Cache, bool Messages, bool Errors)? console;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly bool handleRuntimeLog;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Thread? thread;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private bool aborted;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly object messageQueueSyncObj = new object();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly ConcurrentQueue<QueueItem> messageQueue = new ConcurrentQueue<QueueItem>();

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly SemaphoreSlim messageQueueSignal = new SemaphoreSlim(0);


	/// <summary>
	/// Either a message to write or, with Abort set, the token that ends the logger thread; the
	/// other fields are unused on the token.
	/// </summary>
	private struct QueueItem
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public bool Abort;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public Func<string>? LogFileNameGetter;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public DateTime Time;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public CodabixRuntimeLogCategory Category;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public string Message;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public Action? LogCompletedCallback;
	}
}
