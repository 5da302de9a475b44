/*
 * Builds ADODB command parameters whose values first pass through FormatValue. Null becomes
 * DBNull, a string is cut to maxLen when maxLen is nonzero, and a DateTime becomes text in the
 * given mask; any other value passes through unchanged.
 */
using System;

namespace SylaVia
{
	internal static class PG
	{
		internal static ADODB.Parameter Get<T>(ADODB.Command cmd, string paramName, ADODB.DataTypeEnum dataType, int maxLen, T prop, ADODB.ParameterDirectionEnum direction = ADODB.ParameterDirectionEnum.adParamInput)
		{
			return cmd.CreateParameter(paramName, dataType, direction, maxLen, FormatValue(prop, maxLen));
		}

		internal static ADODB.Parameter Get<T>(ADODB.Command cmd, string paramName, ADODB.DataTypeEnum dataType, int maxLen, T prop, string dateTimeMask, ADODB.ParameterDirectionEnum direction = ADODB.ParameterDirectionEnum.adParamInput)
		{
			return cmd.CreateParameter(paramName, dataType, direction, maxLen, FormatValue(prop, maxLen, dateTimeMask));
		}

		public static dynamic FormatValue(dynamic prop, int maxLen = 0, string dateTimeMask = null)
		{
			if (prop == null)
				return Convert.DBNull;
			dynamic res = prop;
			if (prop is string)
			{
				var str = prop as string;
				// A maxLen of 0 means no limit; with maxLen 3, "abcdef" becomes "abc".
				if (maxLen != 0 && str.Length > maxLen)
					res = str.Substring(0, maxLen);
				return res;
			}
			if (prop is DateTime)
			{
				var dt = (DateTime)prop;
				if (!string.IsNullOrWhiteSpace(dateTimeMask))
					res = dt == default(DateTime) ? Convert.DBNull : dt.ToString(dateTimeMask);
				return res;
			}
			return res;
		}
	}
}
