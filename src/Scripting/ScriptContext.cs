/*
 * Carries the state of one script run: a variable collection shared by every function call, and a
 * position value.
 */
namespace Syvidex.Scripting
{
	public class ScriptContext
	{
		#region Private Members		

		private VariableCollection variables;
		private int position;
		
		#endregion
		#region Constructors
		
		public ScriptContext()
		{
			// The setter is private, so this collection instance lasts as long as the context.
			Variables = new VariableCollection();
		}
		
		#endregion
		#region Properties

		public VariableCollection Variables
		{
			get { return variables; }
			private set { variables = value; }
		}

		public int Position
		{
			get { return position; }
			set { position = value; }
		}
				
		#endregion
	}
}
