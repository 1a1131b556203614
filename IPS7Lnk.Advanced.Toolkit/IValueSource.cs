internal interface IValueSource
{
	IValueSlot GetValueSlot();
}
internal interface IValueSlot
{
	bool HasValue();

	object GetValue();

	void Reset();
}
internal interface IValueEnumerator<T> : IValueSlot, IRefreshable
{
	[System.Runtime.CompilerServices.SpecialName]
	T GetValue();
}
