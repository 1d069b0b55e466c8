/*
 * Turns each row of a DataTable into an ExpandoObject with one member per column, so callers can
 * read fields as dynamic properties; the list keeps row order, and an empty table gives an empty
 * list.
 */
using System.Collections.Generic;
using System.Data;
using System.Dynamic;

namespace Dbax32wrapper
{
    public static class DataTableExtensions
    {
        public static List<dynamic> ToDynamic(this DataTable dt)
        {
            var dynamicDt = new List<dynamic>();
            foreach (DataRow row in dt.Rows)
            {
                dynamic dyn = new ExpandoObject();
                dynamicDt.Add(dyn);
                foreach (DataColumn column in dt.Columns)
                {
                    var dic = (IDictionary<string, object>)dyn;
                    // Values are copied unchanged, so a database null arrives as DBNull.Value, not
                    // null.
                    dic[column.ColumnName] = row[column];
                }
            }
            return dynamicDt;
        }
    }
}
