/*
 * Turns each DataRow of a table into an ExpandoObject keyed by column name, so rows can be read as
 * dynamic objects with one property per column; an empty table gives an empty list.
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
                    // A database null is copied as DBNull.Value, not as a C# null.
                    dic[column.ColumnName] = row[column];
                }
            }
            return dynamicDt;
        }
    }
}
