using System;

namespace ModbusLibNet
{
	internal static class ExceptionWrapper
	{
		/// <summary>
		/// Only the two NModbus exception types are wrapped; any other exception is returned as the
		/// same instance.
		/// </summary>
		public static Exception Convert(Exception ex)
		{
			//used to wrap other exception from nmodbus to seant the modbus lib everywhere
			if (ex is NModbus.SlaveException)
				return new SlaveException((NModbus.SlaveException)ex);

			if (ex is NModbus.InvalidModbusRequestException)
				return new InvalidModbusRequestException((NModbus.InvalidModbusRequestException)ex);

			return ex;
		}

	}
}
