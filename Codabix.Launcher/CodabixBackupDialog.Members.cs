using System;
using System.Windows;
using Codabix.BackupAndRestore;
using Codabix.Host.Host;

namespace BackupDialogs {

	internal sealed partial class BackupOptionsWindow {

		private sealed partial class DialogState {

			private Exception error;
			private bool finished;

			/// <summary>The dialog shows: the worker starts.</summary>
			public void OnDialogOpened(object sender, EventArgs e) {
				if (!this.WorkerThread.IsAlive && !this.finished) {
					this.WorkerThread.Start();
				}
			}

			/// <summary>
			/// The worker: a backup of the project directory (<see cref="CodabixBackup.CreateBackup(string, bool, CodabixBackupScanOptions, string, Codabix.Configuration.CodabixProjectSettings, Func{bool}?, Action{string}?)"/>),
			/// or the restore of the backup into it with the chosen settings (<see cref="CodabixHost.RestoreBackupAndSetAdminPassword(string, CodabixBackupScanOptions, ValueTuple{string, Codabix.Configuration.CodabixProjectSettings}?, ValueTuple{byte[], byte[]}?, Func{bool}, Action{string})"/>).
			/// </summary>
			public void RunWorker() {
				try {
					if (this.IsModern) {
						CodabixHost.RestoreBackupAndSetAdminPassword(this.FilePath, this.Options, (this.ProjectName, this.ProjectSettings), this.KeyPair,
							() => this.IsCancelled, message => this.PendingMessage = message);
					} else {
						CodabixBackup.CreateBackup(this.FilePath, this.IsFilePathChanged, this.Options, this.ProjectName, this.ProjectSettings,
							() => this.IsCancelled, message => this.PendingMessage = message);
					}
				}
				catch (Exception ex) {
					this.error = ex;
				}
				this.finished = true;
			}

			/// <summary>Shows the worker's status; when it has ended, closes the progress dialog and shows the result.</summary>
			public void OnPollTimerTick(object sender, EventArgs e) {
				var message = this.PendingMessage;
				if (message != null) {
					this.PendingMessage = null;
					this.Dialog.SetContent(message);
				}
				if (!this.finished) {
					return;
				}

				this.PollTimer.Stop();
				this.Dialog.Close();
				var result = new MessageDialog();
				result.SetCaption(this.Owner.Title);
				result.SetCommonButtons(DialogImage.Ok);
				if (this.error != null) {
					result.SetStandardIcon(DialogIcon.Error);
					result.SetMainInstruction(this.IsModern ? StringTable.aap(-1196267452) : StringTable.aap(-1196267479));
					result.SetContent(this.error.Message);
				} else {
					result.SetStandardIcon(DialogIcon.ShieldSuccessGreenBar);
					result.SetMainInstruction(this.IsModern ? StringTable.aap(-1196267513) : StringTable.aap(-1196267538));
					result.SetContent(this.FilePath);
				}
				result.Show(this.Source);
			}

			/// <summary>The restore stops the engine of this process first (the project must not be in use).</summary>
			public void OnRestoreDialogOpened(object sender, EventArgs e) {
				if (this.Source.GetCurrentState() == ServiceState.Running) {
					this.Source.BeginShutdown(null, true);
				}
			}

			public void OnRestoreDialogClosing(object sender, EventArgs e) => this.IsCancelled = !this.finished;

			public void OnBackupDialogOpened(object sender, EventArgs e) => this.IsDialogReady = true;

			public void OnBackupDialogClosing(object sender, EventArgs e) => this.IsCancelled = !this.finished;

			/// <summary>The dialog closed: the worker is asked to stop and the status polling ends with it.</summary>
			public void OnDialogClosing(object sender, EventArgs e) {
				if (!this.finished) {
					this.IsCancelled = true;
				}
			}
		}

		private sealed partial class ModernDialogContext {
			/// <summary>Cancels the restore; the dialog stays until the worker has stopped.</summary>
			public void OnButtonClicked(object sender, ButtonClickEventArgs e) {
				this.State.IsCancelled = true;
				e.Cancel = true;
			}
		}

		private sealed partial class LegacyDialogContext {
			/// <summary>Cancels the backup; the dialog stays until the worker has stopped.</summary>
			public void OnButtonClicked(object sender, ButtonClickEventArgs e) {
				this.State.IsCancelled = true;
				e.Cancel = true;
			}

			public void OnCommonButtonClicked(object sender, CommonButtonEventArgs e) {
				this.State.IsCancelled = true;
				e.Cancel = !this.State.IsCancelled || this.State.WorkerThread.IsAlive;
			}
		}
	}
}
