/// <summary>
/// Lists the Melsec device areas an address can name. Each member has an explicit numeric value,
/// and that value is what the enum converts to.
/// </summary>
internal enum DeviceCode
{
	InputRelay = 88,
	OutputRelay = 89,
	LinkRelay = 66,
	InternalRelay = 77,
	SpecialRelay = 109,
	LinkRegister = 87,
	DataRegister = 68,
	FileRegister = 82,
	SpecialLinkRegister = 119,
	TsTimerContact = 84,
	TcTimerCoil = 116,
	TnTimerCurrentValue = 73,
	SsRetenitiveTimerContact = 83,
	ScRetenitiveTimerCoil = 115,
	SnRetenitiveTimerCurrentValue = 105,
	CsCounterContact = 67,
	CcCounterCoil = 99,
	CnCounterCurrentValue = 74,
	LatchRelay = 76
}
