using System;

namespace Syvidex
{
    /// <summary>
    /// Use Syvidex.Variable or Syvidex.IVariable instead of this class.
    /// </summary>
    [Obsolete("Use Syvidex.Variable or Syvidex.IVariable (2009.12.15)")]
    public class Param : Syvidex.Data.Field
    {
        /// <summary>Initializes a new instance of Param.</summary>
        public Param()
            : base()
        {
        }

        /// <summary>Initializes a new instance of Param with the supplied name.</summary>
        /// <param name="name">The name.</param>
        public Param(string name)
            : base(name)
        {
        }

        /// <summary>Initializes a new instance of Param with the supplied name and value.</summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public Param(string name, string value)
            : base(name, value)
        {
        }

        public override string ToString()
        {
            return ToString("=");
        }

        public string ToString(string fieldsep)
        {
            return Name + fieldsep + Value;
        }
    }
}
