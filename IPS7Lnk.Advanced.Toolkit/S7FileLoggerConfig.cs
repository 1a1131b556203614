/*
 * Configuration of one file logger, which ToXElement serializes to XML. The common settings are
 * always added as attributes to the base element. The trigger address, the reset and edge flags,
 * the log-once flag and the comparison or limit settings are added only for the trigger types that
 * use them. Guids are written with a resource-defined format string and then upper-cased.
 */
using System;
using System.Xml.Linq;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models;

internal sealed partial class S7FileLoggerConfig : GuidedXmlElement
{
	private PlcAddress triggerAddress;

	private bool resetFlag;

	private bool isActive;

	private bool isEnabled;

	private TimeSpan interval;

	private int comparisonValue;

	private bool edgeTriggered;

	private int upperLimit;

	private TimeSpan timeout;

	private bool writeHeader;

	private bool compareEqual;

	private bool aboveLimit;

	private bool aboveOrEqualLimit;

	private bool createNewFile;

	private bool belowLimit;

	private bool belowOrEqualLimit;

	private bool logOnce;

	private int lowerLimit;

	private string name;

	private int maxFileCount;

	private Guid id;

	private Guid projectId;

	private S7FileLoggerTriggerType triggerType;

	private bool useTimestamp;

	public S7FileLoggerConfig(string name)
	{
		Initialize(name);
	}

	public override string ToString()
	{
		return name;
	}

	public override XElement ToXElement()
	{
		XElement xElement = base.ToXElement();
		// interval and timeout are written as total milliseconds; for example, a 2.5 second
		// interval becomes 2500.
		xElement.Add(new XAttribute(ResourceStrings.Get(-1055687514), name), new XAttribute(ResourceStrings.Get(-1055690157), writeHeader), new XAttribute(ResourceStrings.Get(-1055690077), isEnabled), new XAttribute(ResourceStrings.Get(-1055690099), isActive), new XAttribute(ResourceStrings.Get(-1055690096), createNewFile), new XAttribute(ResourceStrings.Get(-1055690026), interval.TotalMilliseconds), new XAttribute(ResourceStrings.Get(-1055690015), id.ToString(ResourceStrings.Get(-1055690583)).ToUpper()), new XAttribute(ResourceStrings.Get(-1055690038), projectId.ToString(ResourceStrings.Get(-1055690583)).ToUpper()));
		xElement.Add(new XAttribute(ResourceStrings.Get(-1055688149), timeout.TotalMilliseconds));
		xElement.Add(new XAttribute(ResourceStrings.Get(-1055690495), useTimestamp));
		xElement.Add(new XAttribute(ResourceStrings.Get(-1055690385), maxFileCount));
		// Flag triggers write the address, the reset flag and the edge flag; ValueChange and
		// Conditional triggers write only the address; Flag and Conditional triggers also write
		// logOnce.
		if (triggerType == S7FileLoggerTriggerType.Flag)
		{
			xElement.Add(new XAttribute(ResourceStrings.Get(-1055688051), triggerAddress));
			xElement.Add(new XAttribute(ResourceStrings.Get(-1055690420), resetFlag));
			xElement.Add(new XAttribute(ResourceStrings.Get(-1055690404), edgeTriggered));
		}
		if (triggerType == S7FileLoggerTriggerType.ValueChange || triggerType == S7FileLoggerTriggerType.Conditional)
		{
			xElement.Add(new XAttribute(ResourceStrings.Get(-1055688051), triggerAddress));
		}
		if (triggerType == S7FileLoggerTriggerType.Flag || triggerType == S7FileLoggerTriggerType.Conditional)
		{
			xElement.Add(new XAttribute(ResourceStrings.Get(-1055690308), logOnce));
		}
		if (triggerType == S7FileLoggerTriggerType.Conditional)
		{
			// An equality comparison skips the lower-limit branch, but the upper-limit block below
			// still runs, so with compareEqual and an above flag both set, both groups of
			// attributes are written.
			if (compareEqual)
			{
				xElement.Add(new XAttribute(ResourceStrings.Get(-1055690272), compareEqual), new XAttribute(ResourceStrings.Get(-1055690404), comparisonValue));
			}
			else if (belowLimit || belowOrEqualLimit)
			{
				// When both below flags are set, only belowOrEqualLimit is written; lowerLimit
				// follows in either case.
				if (belowOrEqualLimit)
				{
					xElement.Add(new XAttribute(ResourceStrings.Get(-1055690299), belowOrEqualLimit));
				}
				else if (belowLimit)
				{
					xElement.Add(new XAttribute(ResourceStrings.Get(-1055690253), belowLimit));
				}
				xElement.Add(new XAttribute(ResourceStrings.Get(-1055690356), lowerLimit));
			}
			if (aboveLimit || aboveOrEqualLimit)
			{
				// Likewise, aboveOrEqualLimit takes precedence over aboveLimit, and upperLimit is
				// written with either one.
				if (aboveOrEqualLimit)
				{
					xElement.Add(new XAttribute(ResourceStrings.Get(-1055690719), aboveOrEqualLimit));
				}
				else if (aboveLimit)
				{
					xElement.Add(new XAttribute(ResourceStrings.Get(-1055690287), aboveLimit));
				}
				xElement.Add(new XAttribute(ResourceStrings.Get(-1055690343), upperLimit));
			}
		}
		return xElement;
	}
}
