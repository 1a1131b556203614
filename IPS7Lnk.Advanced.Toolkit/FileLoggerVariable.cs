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
		return this.address.ToString();
	}

	public override System.Xml.Linq.XElement ToXElement()
	{
		System.Xml.Linq.XElement xelement = base.ToXElement();
		xelement.Add(new object[]
		{
			new System.Xml.Linq.XAttribute("v82", this.name),
			new System.Xml.Linq.XAttribute("v303", this.enabled),
			new System.Xml.Linq.XAttribute("v274", this.address.ToString()),
			new System.Xml.Linq.XAttribute("v272", EnumTextHelper.GetText(this.variableType))
		});
		if (this.interval != null)
		{
			xelement.Add(new System.Xml.Linq.XAttribute("v701", this.interval));
		}
		if (this.aggregation != 0)
		{
			xelement.Add(new System.Xml.Linq.XAttribute("v297", this.aggregation));
		}
		System.Xml.Linq.XElement xelement2 = new System.Xml.Linq.XElement("v292", new System.Xml.Linq.XAttribute("v272", EnumTextHelper.GetText(this.formatter.GetFormatType())));
		S7FileLoggerFormatType s7FileLoggerFormatType = this.formatter.GetFormatType();
		string text = string.Empty;
		if (s7FileLoggerFormatType == 0)
		{
			text = EnumTextHelper.GetText(this.formatter.GetNumericFormat());
		}
		else if (s7FileLoggerFormatType == S7FileLoggerFormatType.Date)
		{
			text = this.formatter.GetDateFormat();
		}
		else if (s7FileLoggerFormatType == S7FileLoggerFormatType.Time)
		{
			text = this.formatter.GetTimeFormat();
		}
		else if (s7FileLoggerFormatType == S7FileLoggerFormatType.DateTime)
		{
			text = this.formatter.GetDateTimeFormat();
		}
		if (s7FileLoggerFormatType == S7FileLoggerFormatType.Binary)
		{
			text = EnumTextHelper.GetText(this.formatter.GetBinaryFormat());
		}
		else if (s7FileLoggerFormatType == S7FileLoggerFormatType.Hexadecimal)
		{
			text = EnumTextHelper.GetText(this.formatter.GetHexadecimalFormat());
		}
		if (text.Length != 0)
		{
			xelement2.Add(new System.Xml.Linq.XAttribute("v292", text));
		}
		if (s7FileLoggerFormatType == S7FileLoggerFormatType.Boolean)
		{
			xelement2.Add(new System.Xml.Linq.XAttribute("v250", this.formatter.GetTrueText()));
			xelement2.Add(new System.Xml.Linq.XAttribute("v554", this.formatter.GetFalseText()));
		}
		if (this.formatter.GetDecimalPlaces() != 0)
		{
			xelement2.Add(new System.Xml.Linq.XAttribute("v557", this.formatter.GetDecimalPlaces()));
		}
		xelement.Add(xelement2);
		return xelement;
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
