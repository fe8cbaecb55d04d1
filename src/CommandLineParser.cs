using System.Collections.Generic;

namespace Syvidex
{
	/// <summary>
	/// Parses command-line arguments
	/// </summary>
	/// <example>
	/// <code>
	/// CommandLineParser p = new CommandLineParser(args);
	/// string newfile = p.GetSwitchData("new");
	/// </code>
	/// </example>
	[System.Obsolete("Use the class Syvidex.System.StartupParameters")]
	public class CommandLineParser
	{
		private class SwitchItem
		{
			public string Name = "";
			public string Data = "";
		}

		List<SwitchItem> switches = null;
		List<string> data = null;

		/// <summary>
		/// A switch takes the next argument as its data unless that argument is itself a switch.
		/// "-new a.txt -v" gives new="a.txt" and v="".
		/// </summary>
		public CommandLineParser(string[] args)
		{
			switches = new List<SwitchItem>();
			data = new List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (IsSwitch(args[i]))
				{
					SwitchItem item = new SwitchItem();
					// Only the first character is stripped, so "--x" is stored as "-x".
					item.Name = args[i].Substring(1);
					if (i + 1 < args.Length && !IsSwitch(args[i + 1]))
					{
						i++;
						item.Data = args[i];
					}
					
					switches.Add(item);
				}
				else
					data.Add(args[i]);
			}
		}

		/// <summary>
		/// Returns a boolean value indicating if the specified parameter is a switch.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool IsSwitch(string value)
		{
			// A lone "-" or "/" counts as data. Any longer argument starting with "/", including a
			// path, counts as a switch.
			return value.Length > 1 && (value.StartsWith("-") || value.StartsWith("/"));
		}

		/// <summary>
		/// Returns the zero-based index of the specified switch
		/// </summary>
		/// <param name="switchname"></param>
		/// <returns></returns>
		public int IndexOfSwitch(string switchname)
		{
			int index = -1;
			for (int i=0; i<switches.Count; i++)
			{
				// Names are compared case-sensitively. With repeated switches only the first is
				// found.
				if (switches[i].Name == switchname)
				{
					index = i;
					break;
				}
			}
			return index;
		}


		/// <summary>
		/// Returns a boolean value indicating if the specified switch exists
		/// </summary>
		/// <param name="switchname"></param>
		/// <returns></returns>
		public bool SwitchExists(string switchname)
		{
			return IndexOfSwitch(switchname) >= 0;
		}

		/// <summary>
		/// Returns the data associated with the specified switch, or an empty string
		/// if the switch is not found
		/// </summary>
		/// <param name="switchname"></param>
		/// <returns></returns>
		public string GetSwitchData(string switchname)
		{
			int index = IndexOfSwitch(switchname);
			if (index >= 0)
				return switches[index].Data;
			else
				return "";
		}

		/// <summary>
		/// Returns a string array of all no-switch command line arguments in the order
		/// encountered.
		/// </summary>
		/// <returns></returns>
		public string[] GetData()
		{
			return data.ToArray();
		}

		/// <summary>
		/// Returns the number of parameters parsed;
		/// </summary>
		public int Count
		{
			get
			{ 
				// A switch and its data count as one parameter.
				return switches.Count + data.Count; 
			}
		}

		public int SwitchCount { get { return switches.Count; } }
	}
}
