using System;
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace Codabix.Common
{
    public static class DbParameterExtensions
    {
        /// <summary>
        /// SQL Server does not support SByte and most unsigned types. This method converts such values to wider types that SQL Server supports.
        /// </summary>
		public static void SetValueExtWithSqlServerConversion(this DbParameter parameter, object value)
		{
			// Only SqlParameter values are widened. Other providers get the value unchanged.
			if (parameter is SqlParameter)
			{
				// Each type maps to a signed type that holds its whole range, except ulong to
				// double, which rounds above 2^53.
				if (value is sbyte v1)
					parameter.Value = (short)v1;
				else if (value is ushort v2)
					parameter.Value = (int)v2;
				else if (value is uint v3)
					parameter.Value = (long)v3;
				else if (value is ulong v4)
					parameter.Value = (double)v4;
				else
					parameter.Value = value;
			}
			else
				parameter.Value = value;
		}
	}
}
