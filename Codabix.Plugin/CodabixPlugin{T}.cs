/*
 * Defines two attributes that each hold a required title or version string, and a generic plugin
 * base class that owns one settings object of type T. On start it loads settings from a JSON or
 * XML file, and SaveSettings writes them back. While the plugin runs, a file watcher tracks the
 * settings file. Each save records a stopwatch time, so file events within one second of a save
 * are ignored. Other events call OnSettingsFileChanged, but only while the watching flag set in
 * AfterStart and cleared in AfterStop is on.
 */
using System;
using System.IO;

namespace Codabix.Plugin
{
	/// <summary>
	/// Codabix 플러그인에 대한 디스크립터를 표현하는 특성입니다.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class CodabixPluginTitleAttribute : Attribute
	{
		public CodabixPluginTitleAttribute(string title)
		{
			Lorvirix.Guard.DenyNullOrEmpty(title, nameof(title));
			this.title = title;
		}
		public string Title { get { return this.title; } }
		readonly string title;
	}
	/// <summary>
	/// Codabix 플러그인에 대한 디스크립터를 표현하는 특성입니다.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class CodabixPluginVersionAttribute : Attribute
	{
		public CodabixPluginVersionAttribute(string version)
		{
			Lorvirix.Guard.DenyNullOrEmpty(version, nameof(version));
			this.version = version;
		}
		public string Version { get { return this.version; } }
		readonly string version;
	}
}

namespace Codabix.Plugin
{
	using System;
	using System.Diagnostics;
	using System.Threading;
	using Codabix.Configuration;
	using Lorvirix;
	/// <summary>
	/// Codabix 플러그인을 구현할 때의 기본 클래스를 정의합니다.
	/// </summary>
	public abstract partial class CodabixPlugin<T> : CodabixPlugin where T : CodabixSettings, new()
	{
		#region 생성
		/// <summary>
		/// <see cref="CodabixPlugin{T}"/> 클래스의 새 인스턴스를 초기화합니다.
		/// </summary>
		/// <param name="host">플러그인이 호스트되어 있는 호스트에 대한 참조입니다. 이 값은 <see langword="null"/>이 될 수 없습니다.</param>
		protected CodabixPlugin(ICodabixPluginHost host, string licenseProductOption = null)
			: base(host, licenseProductOption)
		{
			// The instance is created once, and LoadSettings reads into this same object, so
			// references taken from Settings stay current after a reload.
			this.settingsObject = new T();
			this.stateLock = new object();
			// lastSaveTime starts at 0, so file events in the first second after construction are
			// also ignored.
			this.stopwatch = Stopwatch.StartNew();
		}
		#endregion

		#region 속성
		/// <summary>
		/// 이 어플리케이션의 설정을 가져옵니다.
		/// </summary>
		public T Settings { get { return this.settingsObject; } }
		readonly T settingsObject;
		readonly object stateLock;
		readonly Stopwatch stopwatch;
		FileSystemWatcher settingsWatcher;
		bool isWatchingSettings;
		long lastSaveTime;
		#endregion
		#region 설정 읽기 및 저장
		/// <summary>
		/// 이 어플리케이션의 설정을 읽습니다.
		/// </summary>
		public void LoadSettings()
		{
			// A missing file yields an empty Settings tree rather than null; null only comes from
			// an extension that is neither JSON nor .xml, and then nothing is read.
			var data = this.GetSettingsData();
			if (data is not null)
				this.settingsObject.Read(data);
		}
		/// <summary>
		/// 이 어플리케이션의 설정을 설정 파일에 저장합니다.
		/// </summary>
		public virtual void SaveSettings()
		{
			var data = this.GetSettingsData();
			if (data is not null)
			{
				// The time is stored before the file is written, so the watcher events caused by
				// this save fall inside the one-second ignore window.
				lock (this.stopwatch)
					this.lastSaveTime = this.stopwatch.ElapsedMilliseconds;
				this.settingsObject.Write(data);
				data.Save(this.SettingsActualFilePath);
			}
		}
		#endregion
		#region Plugin 기능 구현용

		/// <summary>
		/// 시작합니다.
		/// </summary>
		protected override void StartCore()
		{
			// Subclasses can call StartCore(false) to start without loading settings.
			this.StartCore(true);
		}
		protected sealed override void BeforeStart()
			=> base.BeforeStart();
		/// <summary>
		/// 시작합니다.
		/// </summary>
		/// <param name="loadSettings">설정을 읽을지 여부입니다.</param>
		protected virtual void StartCore(bool loadSettings)
		{
			base.StartCore();
			if (loadSettings)
				this.LoadSettings();
		}
		protected sealed override void AfterStart()
		{
			base.AfterStart();
			lock (this.stateLock)
				this.isWatchingSettings = true;

			try
			{
				var i = new FileInfo(this.SettingsFilePath);
				this.settingsWatcher = new(i.DirectoryName, i.Name);
				this.settingsWatcher.Created += this.HandleSettingsFileEvent;
				this.settingsWatcher.Changed += this.HandleSettingsFileEvent;
				this.settingsWatcher.Deleted += this.HandleSettingsFileEvent;
				this.settingsWatcher.Renamed += this.HandleSettingsFileEvent;
				this.settingsWatcher.EnableRaisingEvents = true;
			}
			catch (Exception ex) when (ex.CanCatch()) { /* 파일 감시를 못했으면 그냥 무시하고 넘어갑니다. */ }
		}

		protected sealed override void BeforeStop()
			=> base.BeforeStop();
		protected sealed override void AfterStop()
		{
			base.AfterStop();
			// The watcher is null when its creation in AfterStart failed.
			if (this.settingsWatcher is not null)
			{
				this.settingsWatcher.EnableRaisingEvents = false;
				this.settingsWatcher.Dispose();
			}
			// Taking stateLock waits for any handler already running, so OnSettingsFileChanged is
			// not entered after stop finishes.
			lock (this.stateLock)
				this.isWatchingSettings = false;
		}
		#endregion

		protected (string settingsActualFilePath, FileStream stream) OpenSettingsFileStreamIfExists()
		{
			FileStream fs = null;
			var settingsActualFilePath = this.SettingsActualFilePath;
			if (settingsActualFilePath is not null && File.Exists(settingsActualFilePath))
			{
				for (int i = 0; ; i++)
				{
					try
					{
						fs = File.Open(settingsActualFilePath, FileMode.Open, FileAccess.Read, FileShare.Read | Codabix.IO.CodabixFileShares.Delete);
					}
					catch (IOException ex) when (ex is not FileNotFoundException) // 파일이 없는 경우를 제외한 다른 입출력 문제
					{
						// A locked file is tried 51 times with 50 waits of 20 ms, about one
						// second, before rethrowing. A FileNotFoundException from a file deleted
						// after the Exists check is not retried.
						if (i >= 50) // 50번 정도만 해본다.
							throw;
						else
						{
							Thread.Sleep(20);
							continue;
						}
					}
					break;
				}
			}
			return (settingsActualFilePath, fs);
		}
		protected virtual CodabixSettingsData GetSettingsData()
		{
			string settingsActualFilePath;
			CodabixSettingsData settingsData = null;
			var (__settingsActualFilePath, fs) = this.OpenSettingsFileStreamIfExists();
			settingsActualFilePath = __settingsActualFilePath;
			if (fs is not null)
			{
				using (fs)
				{
					// Any other extension leaves settingsData null, so LoadSettings and
					// SaveSettings do nothing.
					if (settingsActualFilePath.EndsWith(CodabixSettingsJData.DefaultFileExtension, StringComparison.OrdinalIgnoreCase))
						settingsData = CodabixSettingsJData.Load(fs);
					else if (settingsActualFilePath.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
						settingsData = CodabixSettingsXDocumentData.Load(fs);
				}
			}
			else
			{
				// With no file, an empty Settings root lets SaveSettings create the file.
				settingsData = new CodabixSettingsXDocumentData(new System.Xml.Linq.XDocument(new System.Xml.Linq.XElement("Settings")));
			}
			return settingsData;
		}
		protected virtual void OnSettingsFileChanged()
		{
		}
		#region 설정 파일 감시

		/// <summary>
		/// 설정 파일이 바뀌면 호출됩니다.
		/// </summary>
		void HandleSettingsFileEvent(object sender, FileSystemEventArgs e)
		{
			// Example: a save at 5000 ms and an event at 5600 ms gives 600, which is ignored; an
			// event at 6200 ms gives 1200, which passes.
			bool isFromOtherWork = false; // 직접 저장한 뒤 1초 이내에 일어난 변경은 무시합니다.
			lock (this.stopwatch)
				isFromOtherWork = this.stopwatch.ElapsedMilliseconds - this.lastSaveTime > 1_000;
			// The callback runs inside stateLock, so it never overlaps the flag changes in
			// AfterStart or AfterStop.
			lock (this.stateLock)
			{
				if (isFromOtherWork && this.isWatchingSettings)
					this.OnSettingsFileChanged();
			}
		}
		#endregion
	}
}
