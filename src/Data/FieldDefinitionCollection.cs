/*
 * A list of FieldDefinition objects with shortcuts that build a definition from a field name,
 * optionally with a data type, and then add it; the array constructor adds items in array order.
 */
using System.Collections.Generic;

namespace Syvidex.Data
{
    public class FieldDefinitionCollection : List<FieldDefinition>
    {
        public FieldDefinitionCollection() : base() { }

        public FieldDefinitionCollection(FieldDefinition[] items)
        {
            foreach (FieldDefinition fd in items) Add(fd);
        }

        public void Add(string fieldname)
        {
            Add(new FieldDefinition(fieldname));
        }

        public void Add(string fieldname, DataType datatype)
        {
            Add(new FieldDefinition(fieldname, datatype));
        }
    }
}
