/// <summary>
/// Defines the contracts for block values: IBlockValue gives a layout, an untyped value and a read
/// outcome, IBlockList adds a count and indexing, and the cursor interfaces give untyped and typed
/// iteration.
/// </summary>
internal interface IBlockList : IBlockValue, IDescriptorProvider, System.Collections.IEnumerable
{
	int GetCount();

	object this[int index] { get; }
}
internal interface IBlockValue : IDescriptorProvider
{
	BlockLayout GetLayout();

	object GetValue();

	void SetValue(object value);

	new ReadOutcome GetOutcome();

	void SetOutcome(ReadOutcome value);
}
internal interface IBlockSource
{
	IBlockCursor GetCursor();
}
internal interface IBlockCollection<T0> : IBlockSource
{
	IBlockCursor2<T0> GetEnumerator();
}
internal interface IResettable
{
	void Release();
}
internal interface ITypedBlockValue<T0> : IBlockValue, IDescriptorProvider
{
	/// <summary>
	/// Hides the object-returning GetValue, so implementers provide both forms.
	/// </summary>
	new T0 GetValue();

	void SetValue(T0 value);
}
internal interface IDescriptorProvider
{
	ReadOutcome GetOutcome();
}
internal interface IBlockCursor
{
	bool MoveNext();

	object GetCurrent();

	void Reset();
}
internal interface IBlockCursor2<T0> : IBlockCursor, IResettable
{
	/// <summary>
	/// Hides the untyped GetCurrent with a typed one.
	/// </summary>
	new T0 GetCurrent();
}
