namespace IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models
{
	internal enum S7FileLoggerAcknowledgementType
	{
		[FieldLabel("Set Flag")]
		SetFlag = 0,

		[FieldLabel("Clear Flag")]
		ClearFlag = 1,

		[FieldLabel("Toggle Flag")]
		ToggleFlag = 2
	}
}
