using System;
using System.Collections.Generic;
using IPS7Lnk.Advanced.ProjectModel;

[System.Reflection.Preserve]
internal interface IStringFilter
{
	void RemoveMatching(Func<string, bool> predicate);

	IEnumerable<string> SelectMatching(Func<string, bool> predicate);

	void ReplaceMatching(Func<string, bool> predicate, string oldValue, string newValue);
}
