using IPS7Lnk.Advanced.ProjectModel;

internal interface IEnumerableSource<T> : IValueSource
{
	IValueEnumerator<T> GetEnumerator();
}
