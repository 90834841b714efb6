using System.Collections.Generic;

namespace Cylaza.Mediware.CAS.Core
{
    /// <summary>Conditions of a Retrieve call: field, operator and value, joined by a conjunction.</summary>
    public class Criteria
    {
        private readonly List<object[]> _items = new List<object[]>();

        public void Clear()
        {
            _items.Clear();
        }

        public void Add(string field, string condition, object value, string conjunction)
        {
            _items.Add(new object[] { field, condition, value, conjunction });
        }

        /// <summary>The WHERE clause, its values appended to args as @pN parameters.</summary>
        public string ToWhereClause(List<object> args)
        {
            string where = "";
            foreach (object[] item in _items)
            {
                string conjunction = where == "" ? " WHERE " : " " + (((string)item[3]).Trim() == "" ? "AND" : ((string)item[3]).Trim()) + " ";
                where += conjunction + item[0] + " " + item[1] + " @p" + args.Count;
                args.Add(item[2]);
            }
            return where;
        }
    }
}
