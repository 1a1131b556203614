using System;

internal interface IChangeNotifier : IDisposable
{
	void AddChangedHandler(EventHandler handler);

	void RemoveChangedHandler(EventHandler handler);
}
