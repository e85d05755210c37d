// Stand-in for ExcelMapper (Ganss.Excel), which no registry here serves: only the column
// attribute that the program's spreadsheet records carry.
using System;

namespace Ganss.Excel
{
    /// <summary>
    /// Binds a property to a spreadsheet column, by header name or by 1-based column number.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ColumnAttribute : Attribute
    {
        public string Name { get; }
        public int Index { get; }

        public ColumnAttribute(string name)
        {
            Name = name;
        }

        public ColumnAttribute(int index)
        {
            Index = index;
        }
    }
}
