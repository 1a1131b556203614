internal enum DeviceAttribute
{
	InterfaceType = 110955,
	MrpDomainName = 111904,
	Title = 4098,
	SyncDomainName = 111504,
	Version = 111537
}
