namespace Codabix.Plugin
{
	using System;
	/// <summary>
	/// <see cref="CodabixPlugin"/>의 상태를 정의합니다.
	/// </summary>
	public enum CodabixPluginState
	{
		/// <summary>
		/// <see cref="CodabixPlugin"/>이 생성되었지만 작업이 없는 상황입니다.
		/// </summary>
		Created,
		/// <summary>
		/// <see cref="CodabixPlugin"/>이 중지되어 있는 작업이 없는 상황입니다.
		/// </summary>
		Stopped,
		/// <summary>
		/// <see cref="CodabixPlugin"/>이 중지하고 있는 과정입니다.
		/// </summary>
		Stopping,
		/// <summary>
		/// <see cref="CodabixPlugin"/>이 시작되어 동작하고 있는 상황입니다.
		/// </summary>
		Started,
		/// <summary>
		/// <see cref="CodabixPlugin"/>이 시작하고 있는 과정입니다.
		/// </summary>
		Starting,
	}
	/// <summary>
	/// 실행 가능한 Codabix 서버의 기능의 일부를 정의하는 인터페이스입니다.
	/// </summary>
	public interface ICodabixPlugin
	{
		#region 속성
		/// <summary>
		/// 이 플러그인이 호스트되어 있는 호스트에 대한 참조를 가져옵니다.
		/// </summary>
		ICodabixPluginHost Host { get; }
		/// <summary>
		/// 이 플러그인의 작업 상태를 가져옵니다.
		/// </summary>
		CodabixPluginState State { get; }
		/// <summary>
		/// 이 플러그인의 명칭을 가져옵니다.
		/// </summary>
		string Title { get; }
		/// <summary>
		/// 이 플러그인에 대한 설명을 가져옵니다.
		/// </summary>
		string Description { get; }
		/// <summary>
		/// 이 플러그인의 버전을 가져옵니다.
		/// </summary>
		Version Version { get; }
		#endregion
		#region 기능
		/// <summary>
		/// 이 플러그인의 작업을 시작합니다.
		/// </summary>
		void Start();
		/// <summary>
		/// 이 플러그인의 작업을 중지합니다.
		/// </summary>
		void Stop();
		#endregion
	}
}
