/*
 * Base for parsers that turn a script into a string. It holds a variable collection seeded from
 * the constructor arguments, and a later argument whose name matches an earlier one, ignoring
 * case, overwrites that earlier value.
 */
namespace Syvidex.Scripting
{
    public abstract class AbstractScriptParser
    {
        private VariableCollection variables = new VariableCollection();

        protected AbstractScriptParser(params Variable[] vars)
        {
            // A null params array, as when null is passed on its own, is skipped.
            if (vars != null)
                foreach (Variable var in vars)
                    variables.Add(var.Name, var.Value);
        }

        public VariableCollection Variables
        {
            get { return variables; }
        }

        public abstract string Parse(string script);
    }
}
