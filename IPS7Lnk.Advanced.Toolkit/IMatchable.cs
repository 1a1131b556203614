internal interface IMatchable
{
	bool IsMatch(object value);
}
