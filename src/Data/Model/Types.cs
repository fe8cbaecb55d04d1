/*
 * Enumerations for an XML data model: trigger events, named script positions relative to tables,
 * constraints, triggers, functions and procedures, and field data types.
 */
using System;

namespace Syvidex.Data.Model
{
	public enum XmlTriggerType
	{
		None,
		
		Insert,
		
		Update,
		
		Delete
	}
	
	public enum XmlScriptContext
	{
		None,
		
		First,
		
		AfterTables,
		
		AfterConstraints,
		
		AfterTriggers,
		
		AfterFunctions,
		
		AfterProcedures,
		
		Last
	}
	
	public enum XmlFieldDataType
	{
		None,
		
		String,
		
		Text,
		
		Boolean,
		
		Byte,
		
		Integer,
		
		Long,
		
		Double,
		
		Guid,
		
		DateTime,
		
		Image
	}
}
