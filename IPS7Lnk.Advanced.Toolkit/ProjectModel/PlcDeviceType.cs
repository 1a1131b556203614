using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

internal enum PlcDeviceType
{
	Generic = 0,
	Simatic_S7300 = 1314969,
	Simatic_S7400 = 1314970,
	Simatic_S7400H = 1315650,
	Simatic_PC = 1315651,
	x_P_ADR_BUS = 1314972,
	x_S7H_PSEG400_CT = 1315038,
	Hardware = 1315075,
	Configuration = 1315655,
	PC = 1315657,
	Stationmanager = 1335378,
	Project = 1122305,
	Program = 1327367,
	PlcProgram = 1327361,
	x_S7H_PSEGMENT_CT = 1314977,
	x_S7H_PSEG300_0_CT = 1315016,
	x_S7H_IO_NORM_DEVICE_CT = 1316803,
	x_S7H_IO_SEGMENT_CT = 1316808,
	x_S7H_HSP_ET200M_PN_ETER = 2364475,
	HspModule153Variant1 = 2364882,
	HspModule153Variant2 = 2364892,
	CPU_312 = 2364506,
	CPU_313 = 1314820,
	CPU_314C_2_PN_DP = 2364640,
	CPU_315 = 1314823,
	CPU_315_2_DP = 1316617,
	CPU_315_2_PN_DP___1 = 2364608,
	CPU_315_2_PN_DP___2 = 2364794,
	Simatic_HMI = 19798113,
	BusNetwork = 1331714,
	IPNetwork = 1331715,
	Cpu = -1
}
namespace IPS7Lnk.Advanced.ProjectModel
{
	public interface IPlcProjectDataStore : IPlcProjectStore
	{
		PlcDeviceCollection Devices { get; }

		string ProjectName { get; set; }
	}
	public interface IPlcProjectStore
	{
		PlcProjectFormat Format { get; }

		string Name { get; }

		void Load();

		void Load(IPlcProjectStore store);

		void Save();

		void Save(IPlcProjectStore store);
	}
	public interface IPlcProjectFactory
	{
		PlcProject Create(IPlcProjectStore store);
	}
	public interface IPlcProjectStoreFactory
	{
		IPlcProjectStore Create(PlcProjectStorage storage);
	}
	public interface IPlcProjectFormatType
	{
		string Name { get; }

		System.Type Type { get; }

		PlcProjectFormat Create();
	}
	public interface IPlcProjectFileFormatType : IPlcProjectFormatType
	{
		string Extension { get; }
	}
}
