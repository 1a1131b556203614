using System;
using System.Collections.Generic;
using System.Text;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class CodePageFormat : SiemensStoreFileBase
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private List<Encoding> encodings;

	public CodePageFormat(SiemensProjectDirectory directory, PlcProjectFormat format)
		: base(directory, ResourceStrings.caa(-1055693629), format)
	{
		encodings = new List<Encoding>();
	}

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	public static Encoding DefaultEncoding = Encoding.GetEncoding(ResourceStrings.caa(-1055693614));

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	public static readonly string EmptyText = string.Empty;

	public IEnumerable<Encoding> GetEncodings()
	{
		if (encodings.Count == 0)
		{
			Load();
		}
		if (encodings.Count == 0)
		{
			yield return DefaultEncoding;
		}
		foreach (Encoding encoding in encodings)
		{
			yield return encoding;
		}
	}

	public override void Unload()
	{
		encodings.Clear();
		base.Unload();
	}

	protected override void LoadCore()
	{
		encodings.Clear();
		if (TryRead(out var reader))
		{
			try
			{
				string line = reader.ReadLine();
				while (line != null)
				{
					if (int.TryParse(line, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var codePage) && codePage != 0 && codePage != 1)
					{
						try
						{
							encodings.Add(Encoding.GetEncoding(codePage));
						}
						catch (Exception ex) when (ex is NotSupportedException || ex is ArgumentException)
						{
						}
					}
					line = reader.ReadLine();
				}
			}
			finally
			{
				reader.Close();
			}
		}
	}
}
namespace IPS7Lnk.Advanced
{
	[System.Reflection.Preserve]
	public interface ILicenseInfo
	{
		DateTime? ExpiryDate { get; }

		DateTime? SupportExpiryDate { get; }

		bool IsEvaluation { get; }

		bool IsExpired { get; }

		bool IsSupportExpired { get; }

		ILicenseType Type { get; }
	}
	[System.Reflection.Preserve]
	public interface ILicenseType
	{
		/// <summary>
		/// The name of the license type
		/// </summary>
		string Name { get; }

		/// <summary>
		/// The description about the license type
		/// </summary>
		string Description { get; }
	}
	public enum PlcProjectType
	{
		CsvToS7,
		S7Watch,
		Step7ProjectV5,
		IPS7
	}
}
