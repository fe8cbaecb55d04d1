/*
 * Describes one named, typed data field with an optional description. A new instance starts with
 * empty strings and DataType.None. ToString shows the description when one is set and falls back
 * to the name otherwise, so a field displays as "Customer name" rather than "custname" once a
 * description is given.
 */
using System;

namespace Syvidex.Data
{
	public class FieldDefinition : IFieldDefinition
	{
		private DataType datatype;
		private string name;
		private string description;

		#region Constructors

		public FieldDefinition()
		{
			datatype = DataType.None;
			name = String.Empty;
			description = String.Empty;
		}

		public FieldDefinition(string name) : this()
		{
			this.name = name;
		}

		public FieldDefinition(string name, DataType datatype) : this()
		{
			this.name = name;
			this.datatype = datatype;
		}
		
		#endregion
		#region Methods

		public override string ToString()
		{
 			// The comparison is with String.Empty, the value the constructor sets, so a field
 			// whose description was never assigned displays its name.
 			if (description != String.Empty)
				return description;
			else
				return name;
		}
		
		#endregion
		#region Properties

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public DataType DataType
		{
			get { return datatype; }
			set { datatype = value; }
		}
		
		#endregion
	}
}
