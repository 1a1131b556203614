/*
 * A logged variable built from an address string, with defaults applied after the address is set,
 * that serializes itself to XML. ToXElement extends the base element with name, enabled, address
 * and type attributes. It adds interval and aggregation only when they are set, then appends a
 * child element describing how values are formatted, whose attributes depend on the formatter's
 * format type.
 */
using System;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models;

internal sealed partial class FileLoggerVariable : GuidedXmlElement
{
	public FileLoggerVariable(string address)
	{
		this.SetAddress(address);
		this.InitializeDefaults();
	}

	public override string ToString()
	{
		// Calls address.ToString, so the address set in the constructor must not be null.
		return this.address.ToString();
	}

	public override System.Xml.Linq.XElement ToXElement()
	{
		System.Xml.Linq.XElement element = base.ToXElement();
		element.Add(new object[]
		{
			new System.Xml.Linq.XAttribute("v82", this.name),
			new System.Xml.Linq.XAttribute("v303", this.enabled),
			new System.Xml.Linq.XAttribute("v274", this.address.ToString()),
			new System.Xml.Linq.XAttribute("v272", EnumTextHelper.GetText(this.variableType))
		});
		// interval is nullable, so its attribute appears only when it has a value; aggregation is
		// likewise omitted when it is None.
		if (this.interval != null)
		{
			element.Add(new System.Xml.Linq.XAttribute("v701", this.interval));
		}
		if (this.aggregation != S7FileLoggerVariableAggregation.None)
		{
			element.Add(new System.Xml.Linq.XAttribute("v297", this.aggregation));
		}
		// The format type is written as text on the child element, and the same type then selects
		// at most one format-string attribute.
		System.Xml.Linq.XElement formatElement = new System.Xml.Linq.XElement("v292", new System.Xml.Linq.XAttribute("v272", EnumTextHelper.GetText(this.formatter.GetFormatType())));
		S7FileLoggerFormatType formatType = this.formatter.GetFormatType();
		string text = string.Empty;
		// Numeric, Date, Time and DateTime are handled by this chain and Binary and Hexadecimal by
		// the next one; the chains test distinct types, so at most one assigns text. For example,
		// Hexadecimal leaves text empty here and sets it in the second chain.
		if (formatType == S7FileLoggerFormatType.Numeric)
		{
			text = EnumTextHelper.GetText(this.formatter.GetNumericFormat());
		}
		else if (formatType == S7FileLoggerFormatType.Date)
		{
			text = this.formatter.GetDateFormat();
		}
		else if (formatType == S7FileLoggerFormatType.Time)
		{
			text = this.formatter.GetTimeFormat();
		}
		else if (formatType == S7FileLoggerFormatType.DateTime)
		{
			text = this.formatter.GetDateTimeFormat();
		}
		if (formatType == S7FileLoggerFormatType.Binary)
		{
			text = EnumTextHelper.GetText(this.formatter.GetBinaryFormat());
		}
		else if (formatType == S7FileLoggerFormatType.Hexadecimal)
		{
			text = EnumTextHelper.GetText(this.formatter.GetHexadecimalFormat());
		}
		// An empty string adds nothing, so types with no branch here, or a format method that
		// returns empty text, produce no format attribute.
		if (text.Length != 0)
		{
			formatElement.Add(new System.Xml.Linq.XAttribute("v292", text));
		}
		// Boolean formats add the true and false texts instead of a format string.
		if (formatType == S7FileLoggerFormatType.Boolean)
		{
			formatElement.Add(new System.Xml.Linq.XAttribute("v250", this.formatter.GetTrueText()));
			formatElement.Add(new System.Xml.Linq.XAttribute("v554", this.formatter.GetFalseText()));
		}
		// Decimal places are written for any format type, but only when non-zero.
		if (this.formatter.GetDecimalPlaces() != 0)
		{
			formatElement.Add(new System.Xml.Linq.XAttribute("v557", this.formatter.GetDecimalPlaces()));
		}
		element.Add(formatElement);
		return element;
	}

	private PlcAddress address;

	private S7FileLoggerVariableAggregation aggregation;

	private object value;

	private LogValueFormatter formatter;

	private bool enabled;

	private int? interval;

	private string name;

	private PlcStatus status;

	private S7FileLoggerVariableType variableType;

	private IPlcValue plcValue;
}
