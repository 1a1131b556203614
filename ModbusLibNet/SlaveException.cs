using System;

namespace ModbusLibNet
{
	/// <summary>
	/// The device answered with a Modbus exception response.
	/// </summary>
	public class SlaveException : Exception
	{
		readonly NModbus.SlaveException ex;

		internal SlaveException(NModbus.SlaveException toWrap)
			: base(toWrap.Message, toWrap)
		{
			this.ex = toWrap;
		}

		public byte FunctionCode => ex.FunctionCode;

		public byte SlaveExceptionCode => ex.SlaveExceptionCode;
	}
}
