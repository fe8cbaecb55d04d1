/*
 * Shared declarations: DataType lists the value kinds a field definition can report, IQueryReader
 * adds row reading, null checks and DataTable filling to variable lookup, and two delegates handle
 * trace and execute events.
 */
using System;
using System.Data;

namespace Syvidex.Data
{
	public enum DataType
	{
		None,
		
		String,
		
		Int32,
		
		Double,
		
		Boolean,
		
		DateTime
	}
	
	public interface IFieldDefinition
	{
		string Name { get; }
		string Description { get; }
		DataType DataType { get; }
	}
	
	public interface IQueryReader : IVariables, IDisposable
	{
		bool Read();
		bool IsNull(string name);
		void Fill(DataTable table);
	}

	public delegate void DatabaseTraceEventHandler(object sender, DatabaseTraceEventArgs e);

	public delegate void DatabaseExecuteEventHandler(object sender, DatabaseExecuteEventArgs e);
}
