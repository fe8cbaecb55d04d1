/*
 * Gives a list of Field a named type of its own and adds no members.
 */
using System.Collections.Generic;

namespace Syvidex.Data
{
	public class FieldCollection : List<Field>
	{
	}
}
