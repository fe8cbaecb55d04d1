/*
 * Exposes one stored value through typed string, int, double, bool and DateTime views, plus a null
 * flag.
 */
using System;

namespace Syvidex.Data
{
	public interface IField : IFieldDefinition
	{
		string Value { get; set; }
		string StringValue { get; set; }
		int Int32Value { get; set; }
		double DoubleValue { get; set; }
		bool BooleanValue { get; set; }
		DateTime DateTimeValue { get; set; }

		bool IsNull { get; set; }
	}
}
