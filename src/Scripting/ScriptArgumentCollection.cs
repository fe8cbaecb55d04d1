using System;
using System.Collections.Generic;

namespace Syvidex.Scripting
{
	public enum ScriptArgumentType
	{
		None,
		
		Variable,
		
		String,
		
		Number,
		
		List,
		
		Calculation
	}
}
