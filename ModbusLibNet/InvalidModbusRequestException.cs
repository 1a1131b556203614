/*
 * Wraps the NModbus exception and surfaces its ExceptionCode through this library's own type.
 */
using System;

namespace ModbusLibNet
{
	public class InvalidModbusRequestException : Exception
	{
		readonly NModbus.InvalidModbusRequestException ex;

		internal InvalidModbusRequestException(NModbus.InvalidModbusRequestException toWrap)
		{
			this.ex = toWrap;
		}

		public byte ExceptionCode => ex.ExceptionCode;
	}
}
