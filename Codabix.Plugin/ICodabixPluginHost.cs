namespace Codabix.Plugin
{
	using System;
	using System.Collections.Generic;
	using Codabix.LicenseModel;
	/// <summary>
	/// <see cref="ICodabixPlugin"/>을 호스팅하는 호스트에서 제공 가능한 서비스 개체 묶음입니다.
	/// </summary>
	public interface ICodabixPluginHost : IDisposable
	{
		#region 이벤트
		/// <summary>
		/// 속한 플러그인이 시작하고 있을 때 발생합니다.
		/// </summary>
		event EventHandler<CodabixPluginEventArgs> PluginStarting;
		/// <summary>
		/// 속한 플러그인이 시작된 후에 발생합니다.
		/// </summary>
		event EventHandler<CodabixPluginEventArgs> PluginStarted;
		/// <summary>
		/// 속한 플러그인이 중지하고 있을 때 발생합니다.
		/// </summary>
		event EventHandler<CodabixPluginEventArgs> PluginStopping;
		/// <summary>
		/// 속한 플러그인이 중지된 후에 발생합니다.
		/// </summary>
		event EventHandler<CodabixPluginEventArgs> PluginStopped;
		#endregion
		#region 속성
		/// <summary>
		/// 데이터를 저장해야 할 때에 사용해야 하는 폴더에 대한 전체 디렉터리명을 가져옵니다.
		/// </summary>
		string DataDirectory { get; }
		/// <summary>
		/// 데이터를 저장해야 할 때에 사용해야 하는 폴더에 대한 상대 디렉터리명을 가져옵니다.
		/// </summary>
		string RelativeDataDirectory { get; }
		/// <summary>
		/// 엔진에 할당된 라이선스에 대하여 포함된 제품 옵션이 표시된 인스턴스를 가져옵니다.
		/// </summary>
		/// <remarks>이 속성이 <see langword="null"/>이면 라이선스가 만료된 것입니다.</remarks>
		CodabixProductOptions EngineLicenseProductOptions { get; }
		/// <summary>
		/// 라이선스 만료일이 지나서 파일 만료일까지 grace 기간에 들어갔으면 <see langword="true"/>를 가져옵니다.
		/// </summary>
		bool EngineLicenseIsInGracePeriod { get; }
		/// <summary>
		/// 서비스 개체가 존재할 경우 <see cref="ICodabixService"/>를 가져옵니다.
		/// </summary>
		ICodabixServiceProvider ServiceProvider { get; }
		#endregion
		#region 메서드
		/// <summary>
		/// 지정한 플러그인의 설정 파일 백업을 만듭니다.
		/// </summary>
		void CreateSettingsFileBackup(CodabixPlugin plugin);
		/// <summary>
		/// 실행 가능한 Codabix 서버의 기능을 제공하는 인터페이스 구현 객체를 가져옵니다.
		/// </summary>
		/// <returns>실행 가능한 Codabix 서버의 기능을 제공하는 인터페이스 구현 객체를 돌려줍니다.</returns>
		IEnumerable<ICodabixPlugin> GetPlugins();
		/// <summary>
		/// 실행 가능한 Codabix 서버의 기능의 일부를 제공하는 인터페이스 구현 객체를 가져옵니다.
		/// </summary>
		/// <typeparam name="T">크로스 도메인 내에서 접근 가능한 개체의 인터페이스 형식입니다.</typeparam>
		/// <returns>실행 가능한 Codabix 서버의 기능의 일부를 제공하는 인터페이스 구현 객체를 돌려줍니다.</returns>
		IEnumerable<T> GetProviders<T>();
		/// <summary>
		/// 실행 가능한 Codabix 서버의 기능을 제공하는 인터페이스 구현 객체를 가져옵니다.
		/// </summary>
		/// <typeparam name="T">서비스 객체를 규정할 인터페이스 형식입니다.</typeparam>
		/// <returns>찾은 모든 서비스 객체를 구현한 인터페이스 객체를 돌려줍니다.</returns>
		IEnumerable<T> GetServices<T>() where T : ICodabixService;
		/// <summary>
		/// Codabix.Core.exe에게 Codabix Engine을 다시 시작할 필요가 있음을 알립니다.
		/// </summary>
		void RequestRestart();
		#endregion
	}
	/// <summary>
	/// 제품 라이선스에서 볼륨 제품에 대한 관리를 구현하는 서비스 개체의 인터페이스를 정의합니다.
	/// </summary>
	public interface ICodabixPluginLicenseVolumeResourceManager
	{
		/// <summary>
		/// 라이선스에 볼륨 리소스를 요청합니다.
		/// </summary>
		/// <param name="count">요청할 볼륨 리소스의 개수입니다.</param>
		/// <returns>라이선스가 할당한 볼륨 리소스의 개수와 받은 볼륨 리소스가 속한 라이선스의 개수를 돌려줍니다. 이 둘 다 0 이상입니다.</returns>
		(long acquiredCount, long from) TryAcquireVolumeResource(long count = 1L);
		/// <summary>
		/// 라이선스에 볼륨 리소스를 해제합니다.
		/// </summary>
		/// <param name="count">해제할 볼륨 리소스의 개수입니다.</param>
		void ReleaseVolumeResource(long count = 1L);
	}
}
