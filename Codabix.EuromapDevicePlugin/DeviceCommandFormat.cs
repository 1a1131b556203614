/*
 * Declares the plugin's configuration enums. Each enum is tagged with CodabixType for the Codabix
 * type system, and each member is tagged with CodabixTypeValue, which gives it a Name and a
 * DisplayName. No member sets an explicit value, so every int-backed enum numbers its members from
 * 0 in declaration order. Inserting or reordering members therefore shifts the numbers of the
 * later members, while each attribute's Name string stays the same. DeviceStorageType is the only
 * enum whose CodabixType Name lacks the Euromap prefix.
 */
namespace Codabix.EuromapDevicePlugin;
/// <summary>
/// Describes the different command formats supported.
/// </summary>
[CodabixType(Name = "EuromapCommandFormat", DisplayName = "EUROMAP Command Format", Description = "Defines the different command formats supported.")]
enum DeviceCommandFormat: int
{
	/// <summary>
	/// Default is 0, so a field of this type that is never set reads as Default.
	/// </summary>
	[CodabixTypeValue(Name = "Default", DisplayName = "Default")]
	Default,
	[CodabixTypeValue(Name = "MultiLine", DisplayName = "Multi Line")]
	MultiLine,
}

/// <summary>
/// Describes the different command response modes supported.
/// </summary>
[CodabixType(Name = "EuromapCommandResponseMode", DisplayName = "EUROMAP Command Response Mode", Description = "Defines the different command response modes supported.")]
enum DeviceCommandResponseMode: int
{
	/// <summary>
	/// Default is 0 and MayLinger is 1, so an uninitialized value is Default.
	/// </summary>
	[CodabixTypeValue(Name = "Default", DisplayName = "Default")]
	Default,
	[CodabixTypeValue(Name = "MayLinger", DisplayName = "May Linger")]
	MayLinger,
}

/// <summary>
/// Describes the different comparison operand types supported.
/// </summary>
[CodabixType(Name = "EuromapConditionOperandType", DisplayName = "EUROMAP Condition Operand Type", Description = "Defines the different comparison operand types supported.")]
enum DeviceConditionOperandType: int
{
	/// <summary>
	/// String is 0, Numeric 1 and Boolean 2; DeviceScheduleOperandType below repeats the first two
	/// at the same numbers but has no Boolean.
	/// </summary>
	[CodabixTypeValue(Name = "String", DisplayName = "String")]
	String,
	[CodabixTypeValue(Name = "Numeric", DisplayName = "Numeric")]
	Numeric,
	[CodabixTypeValue(Name = "Boolean", DisplayName = "Boolean")]
	Boolean,
}

/// <summary>
/// Describes the different string encodings supported.
/// </summary>
[CodabixType(Name = "EuromapEncoding", DisplayName = "EUROMAP Encoding", Description = "Defines the different string encodings supported.")]
enum DeviceEncoding: int
{
	/// <summary>
	/// UTF8 is 0 and so is the zero-initialized choice; ASCII is 1.
	/// </summary>
	[CodabixTypeValue(Name = "UTF8", DisplayName = "UTF-8")]
	UTF8,
	[CodabixTypeValue(Name = "ASCII", DisplayName = "ASCII")]
	ASCII,
}

/// <summary>
/// Describes the different event data modes supported.
/// </summary>
[CodabixType(Name = "EuromapEventDataMode", DisplayName = "EUROMAP Event Data Mode", Description = "Defines the different event data modes supported.")]
enum DeviceEventDataMode: int
{
	/// <summary>
	/// Default is 0, Append 1 and Rewrite 2, the same numbers as in DeviceReadValueMode and in the
	/// internal DeviceSession enum.
	/// </summary>
	[CodabixTypeValue(Name = "Default", DisplayName = "Default")]
	Default,
	[CodabixTypeValue(Name = "Append", DisplayName = "APPEND")]
	Append,
	[CodabixTypeValue(Name = "Rewrite", DisplayName = "REWRITE")]
	Rewrite,
}

/// <summary>
/// Describes the different line endings supported.
/// </summary>
[CodabixType(Name = "EuromapLineEnding", DisplayName = "EUROMAP Line Ending", Description = "Defines the different line endings supported.")]
enum DeviceLineEnding: int
{
	/// <summary>
	/// CrLf is 0, so a zeroed value selects it; Cr is 1.
	/// </summary>
	[CodabixTypeValue(Name = "CrLf", DisplayName = "CR+LF")]
	CrLf,
	[CodabixTypeValue(Name = "Cr", DisplayName = "CR")]
	Cr,
}

/// <summary>
/// Describes the different comparison operators supported.
/// </summary>
[CodabixType(Name = "EuromapOperator", DisplayName = "EUROMAP Operator", Description = "Defines the different comparison operators supported.")]
enum DeviceOperator: int
{
	/// <summary>
	/// Numbered 0 to 5 in the same order as the internal Kind enum, from Equals at 0 through
	/// LessThanOrEquals at 5.
	/// </summary>
	[CodabixTypeValue(Name = "Equals", DisplayName = "Equals (=)")]
	Equals,
	[CodabixTypeValue(Name = "NotEquals", DisplayName = "Not Equals (!=)")]
	NotEquals,
	[CodabixTypeValue(Name = "GreaterThan", DisplayName = "Greater Than (>)")]
	GreaterThan,
	[CodabixTypeValue(Name = "LessThan", DisplayName = "Less Than (<)")]
	LessThan,
	[CodabixTypeValue(Name = "GreaterThanOrEquals", DisplayName = "Greater Than Or Equals (>=)")]
	GreaterThanOrEquals,
	[CodabixTypeValue(Name = "LessThanOrEquals", DisplayName = "Less Than Or Equals (<=)")]
	LessThanOrEquals,
}

/// <summary>
/// Describes the different protcol types supported.
/// </summary>
[CodabixType(Name = "EuromapProtocolType", DisplayName = "EUROMAP Protocol Type", Description = "Defines the different protcol types supported.")]
enum DeviceProtocolType: int
{
	/// <summary>
	/// This is the only member, so its value 0 is also the default for this type.
	/// </summary>
	[CodabixTypeValue(Name = "Euromap63", DisplayName = "EUROMAP 63")]
	Euromap63,
}

/// <summary>
/// Describes the different modes supported for reading values.
/// </summary>
[CodabixType(Name = "EuromapReadValueMode", DisplayName = "EUROMAP Read Value Mode", Description = "Defines the different modes supported for reading values.")]
enum DeviceReadValueMode: int
{
	/// <summary>
	/// Uses the same 0, 1, 2 layout as DeviceEventDataMode.
	/// </summary>
	[CodabixTypeValue(Name = "Default", DisplayName = "Default")]
	Default,
	[CodabixTypeValue(Name = "Append", DisplayName = "APPEND")]
	Append,
	[CodabixTypeValue(Name = "Rewrite", DisplayName = "REWRITE")]
	Rewrite,
}

/// <summary>
/// Describes the different schedule condition types supported.
/// </summary>
[CodabixType(Name = "EuromapScheduleCondition", DisplayName = "EUROMAP Schedule Condition", Description = "Defines the different schedule condition types supported.")]
enum DeviceScheduleCondition: int
{
	/// <summary>
	/// None is 0 and is therefore what an unset schedule condition holds; Time is 1 and Comparison
	/// is 2.
	/// </summary>
	[CodabixTypeValue(Name = "None", DisplayName = "None (Immediate/Never)")]
	None,
	[CodabixTypeValue(Name = "Time", DisplayName = "Time")]
	Time,
	[CodabixTypeValue(Name = "Comparison", DisplayName = "Comparison")]
	Comparison,
}

/// <summary>
/// Describes the different comparison operand types supported.
/// </summary>
[CodabixType(Name = "EuromapScheduleOperandType", DisplayName = "EUROMAP Schedule Operand Type", Description = "Defines the different comparison operand types supported.")]
enum DeviceScheduleOperandType: int
{
	/// <summary>
	/// The Description text matches DeviceConditionOperandType's, but only String (0) and Numeric
	/// (1) are offered here.
	/// </summary>
	[CodabixTypeValue(Name = "String", DisplayName = "String")]
	String,
	[CodabixTypeValue(Name = "Numeric", DisplayName = "Numeric")]
	Numeric,
}

/// <summary>
/// Describes the different storage types supported.
/// </summary>
[CodabixType(Name = "DeviceStorageType", DisplayName = "EUROMAP Storage Type", Description = "Defines the different storage types supported.")]
enum DeviceStorageType: int
{
	/// <summary>
	/// LocalFileSystem is 0 and so is the zero default; Ftp is 1.
	/// </summary>
	[CodabixTypeValue(Name = "LocalFileSystem", DisplayName = "Local File System")]
	LocalFileSystem,
	[CodabixTypeValue(Name = "Ftp", DisplayName = "FTP")]
	Ftp,
}
