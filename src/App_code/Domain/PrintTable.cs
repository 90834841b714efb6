/*
 * Holds the table layouts read from a print template. Each table has a name, style strings for its
 * header, item and footer rows and their default cells, and an ordered list of fields with their
 * own title, visibility and per-row styles. GenFunction.GetPrintTable builds the list, and a page
 * picks one table out of it by name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cylaza.Mediware.CAS.Domain
{
    /// <summary>A template's table definitions, read by GenFunction.GetPrintTable.</summary>
    public class PrintTableList : List<PrintTable>
    {
        public PrintTable GetPrintTable(string name)
        {
            // The match is exact and case-sensitive. When two tables share a name the first one in
            // template order wins, and a name that matches nothing gives null.
            return this.FirstOrDefault(t => t.Name == name);
        }
    }

    public class PrintTable
    {
        public string Name { get; set; }
        public string TableStyle { get; set; }
        public string HeaderRowStyle { get; set; }
        public string HeaderDefaultCellStyle { get; set; }
        public string ItemRowStyle { get; set; }
        public string ItemDefaultCellStyle { get; set; }
        public string FooterRowStyle { get; set; }
        public string FooterDefaultCellStyle { get; set; }
        public List<PrintField> Fields { get; set; } = new List<PrintField>();
    }

    public class PrintField
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public bool Visible { get; set; }
        public string HeaderStyle { get; set; }
        public string ItemStyle { get; set; }
        public string FooterStyle { get; set; }
    }
}
