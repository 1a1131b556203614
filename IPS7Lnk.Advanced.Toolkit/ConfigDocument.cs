using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

internal sealed class ConfigDocument
{
	private readonly List<ConfigSection> sections;

	public ConfigDocument(IEnumerable<ConfigSection> sections)
	{
		Guard.ArgumentNotNull(sections, ResourceStrings.caa(-1055688655), true);
		this.sections = new List<ConfigSection>(sections);
	}

	public ConfigDocument(params ConfigSection[] sections) : this((IEnumerable<ConfigSection>)sections)
	{
	}

	private static readonly Regex EntryPattern = new Regex(ResourceStrings.caa(-1055688704));

	private static readonly Regex SectionPattern = new Regex(ResourceStrings.caa(-1055688546));

	public static ConfigDocument FromFile(string path)
	{
		return FromFile(path, Encoding.Default);
	}

	public static ConfigDocument FromFile(string path, Encoding encoding)
	{
		ConfigDocument document = null;
		if (File.Exists(path))
		{
			document = new ConfigDocument(Array.Empty<ConfigSection>());
			document.ReadFile(path, encoding);
		}
		return document;
	}

	public static ConfigDocument FromStream(Stream stream)
	{
		return FromStream(stream, Encoding.Default);
	}

	public static ConfigDocument FromStream(Stream stream, Encoding encoding)
	{
		ConfigDocument document = new ConfigDocument(Array.Empty<ConfigSection>());
		document.ReadStream(stream, encoding);
		return document;
	}

	public void Save(string path)
	{
		Save(path, Encoding.Default);
	}

	public void Save(string path, Encoding encoding)
	{
		File.WriteAllText(path, ToString(), encoding);
	}

	public ConfigSection GetSection(string name)
	{
		return FindSections(name).FirstOrDefault();
	}

	public IEnumerable<ConfigSection> EnumerateSections()
	{
		foreach (ConfigSection section in sections)
		{
			yield return section;
		}
	}

	public IEnumerable<ConfigSection> FindSections(string name)
	{
		foreach (ConfigSection section in sections)
		{
			if (string.Equals(section.GetSectionName(), name, StringComparison.OrdinalIgnoreCase))
			{
				yield return section;
			}
		}
	}

	public override string ToString()
	{
		StringBuilder builder = new StringBuilder();
		bool first = true;
		foreach (ConfigSection section in sections)
		{
			if (!first)
			{
				builder.AppendLine();
			}
			builder.Append(section.ToString());
			first = false;
		}
		return builder.ToString();
	}

	private void ReadFile(string path, Encoding encoding)
	{
		StreamReader reader = new StreamReader(path, encoding);
		try
		{
			Parse(reader);
		}
		finally
		{
			reader.Dispose();
		}
	}

	private void ReadStream(Stream stream, Encoding encoding)
	{
		StreamReader reader = new StreamReader(stream, encoding);
		try
		{
			Parse(reader);
		}
		finally
		{
			reader.Dispose();
		}
	}

	private void Parse(StreamReader reader)
	{
		ConfigSection section = null;
		List<string> flags = new List<string>();
		while (!reader.EndOfStream)
		{
			string text = reader.ReadLine().Trim();
			if (text.StartsWith(ResourceStrings.caa(-1055688476)))
			{
				flags.Add(text.TrimStart('#'));
				continue;
			}
			Match sectionMatch = SectionPattern.Match(text);
			if (sectionMatch.Success)
			{
				section = new ConfigSection(sectionMatch.Groups[ResourceStrings.caa(-1055687514)].Value);
				section.AddFlags(flags);
				sections.Add(section);
				flags.Clear();
				continue;
			}
			Match match = EntryPattern.Match(text);
			if (match.Success && section != null)
			{
				section.AddEntry(new LabeledValue(match.Groups[ResourceStrings.caa(-1055687514)].Value, match.Groups[ResourceStrings.caa(-1055688051)].Value, match.Groups[ResourceStrings.caa(-1055688452)].Value));
			}
		}
	}
}
