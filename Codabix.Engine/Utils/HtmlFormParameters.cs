using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
namespace Codabix.Utils;

public class HtmlFormParameters : IEnumerable<KeyValuePair<string, List<string> >>
{
	private readonly IDictionary<string, List<string> > formValues;

	public HtmlFormParameters ()
	{
		// Keys are kept sorted by the default string comparer, so enumeration and ToString list
		// keys in sorted order rather than input order, while each key's values keep their input
		// order.
		formValues = new SortedDictionary<string, List<string> > ();
	}

	public ICollection<string> Keys { get { return formValues.Keys; } }

	public string? this [string key] { get { return GetValue (key); } }

	public static HtmlFormParameters Parse (string input)
	{
		HtmlFormParameters result = new HtmlFormParameters ();

		// Empty segments such as in "a&&b" are skipped, and an empty input yields no keys.
		foreach (string p in input.Split ('&', StringSplitOptions.RemoveEmptyEntries)) {

			string name = p;
			string? value = null;

			// Only the first '=' splits, so "a=b=c" gives name "a" and value "b=c"; without '='
			// the value stays null.
			var pos = p.IndexOf ('=');
			if (pos >= 0) {
				name = p.Substring (0, pos);
				value = p.Substring (pos + 1, p.Length - pos - 1);
			}

			// '+' becomes a space before unescaping, so an escaped "%2B" still decodes to a
			// literal plus.
			name = Uri.UnescapeDataString (name.Replace ('+', ' '));
			if (value != null) {
				value = Uri.UnescapeDataString (value.Replace ('+', ' '));
			}
    
			List<string>? values;
			if (!result.formValues.TryGetValue (name, out values)) {
				values = new List<string> (2);
				result.formValues.Add (name, values);
			}
			// A null value is stored for a bare key and written back by ToString as the key alone.
			values.Add (value!);
		}

		return result;
	}

	public string? GetValue (string key)
	{
		var list = GetValues (key);
		if (list == null) {
			return null;
		}

		// Every list holds at least one entry, so this returns the first value given for the key.
		return list [0];
	}

	public IReadOnlyList<string>? GetValues (string key)
	{
		List<string>? list;
		formValues.TryGetValue (key, out list);
		return list;
	}

	public override string ToString ()
	{
		StringBuilder result = new StringBuilder ();
		int c = 0;
		foreach (var p in formValues) {
			foreach (var v in p.Value) {
				if (c > 0) {
					result.Append ('&');
				}

				// Spaces are escaped as "%20" rather than '+', which Parse decodes back to the
				// same text.
				result.Append (Uri.EscapeDataString (p.Key));

				if (v != null) {
					result.Append ('=').Append (Uri.EscapeDataString (v));
				}
				++c;
			}
		}
		return result.ToString ();
	}

	IEnumerator<KeyValuePair<string, List<string> >> IEnumerable<KeyValuePair<string, List<string> >>.GetEnumerator ()
	{
		return formValues.GetEnumerator ();
	}

	IEnumerator IEnumerable.GetEnumerator ()
	{
		return ((IEnumerable<KeyValuePair<string, List<string> >>)this).GetEnumerator ();
	}
}
