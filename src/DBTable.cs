/*
 * Copies every row of an IDataReader, DataView or DataTable into one list of objects per column,
 * then converts a whole column on request to doubles, DateTimes, strings or the raw objects. The
 * source is read once, in the constructor, so later changes to it are not seen.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace ChartDirector
{

    public class DBTable
    {
        public DBTable(IDataReader reader)
        {
            columns = new List<object>[reader.FieldCount];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = new List<object>();
            }
            // Reads the reader to its end, and the column count is fixed by FieldCount before the
            // first row.
            while (reader.Read())
            {
                for (int c = 0; c < columns.Length; c++)
                {
                    columns[c].Add(reader.GetValue(c));
                }
            }
        }

        public DBTable(DataView view)
        {
            columns = new List<object>[view.Table.Columns.Count];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = new List<object>();
            }
            foreach (DataRowView drv in view)
            {
                for (int c = 0; c < columns.Length; c++)
                {
                    columns[c].Add(drv[c]);
                }
            }
        }

        public DBTable(DataTable dtable)
        {
            columns = new List<object>[dtable.Columns.Count];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = new List<object>();
            }
            foreach (DataRow dr in dtable.Rows)
            {
                for (int c = 0; c < columns.Length; c++)
                {
                    columns[c].Add(dr[c]);
                }
            }
        }

        public double[] getCol(int c)
        {
            // A column index outside the table throws IndexOutOfRangeException.
            object[] objArray = columns[c].ToArray();
            double[] numArray = new double[objArray.Length];
            for (int i = 0; i < objArray.Length; i++)
            {
                if (objArray[i].GetType().Equals(typeof(DateTime)))
                {
                    numArray[i] = Chart.CTime(Convert.ToDateTime(objArray[i]));
                    continue;
                }
                if (Convert.IsDBNull(objArray[i]))
                {
                    numArray[i] = 1.7e+308;
                    continue;
                }
                numArray[i] = Convert.ToDouble(objArray[i]);
            }
            return numArray;
        }

        public DateTime[] getColAsDateTime(int c)
        {
            object[] objArray = columns[c].ToArray();
            DateTime[] timeArray = new DateTime[objArray.Length];
            for (int i = 0; i < objArray.Length; i++)
            {
                if (Convert.IsDBNull(objArray[i]))
                {
                    // DBNull maps to DateTime.MinValue. Other values go through Convert.ToDateTime
                    // and can throw if they cannot be converted.
                    timeArray[i] = DateTime.MinValue;
                    continue;
                }
                timeArray[i] = Convert.ToDateTime(objArray[i]);
            }
            return timeArray;
        }

        public string[] getColAsString(int c)
        {
            object[] objArray = columns[c].ToArray();
            string[] strArray = new string[objArray.Length];
            for (int i = 0; i < objArray.Length; i++)
            {
                // DBNull renders as an empty string, since DBNull.ToString returns String.Empty.
                strArray[i] = objArray[i].ToString();
            }
            return strArray;
        }

        public object[] getColAsObj(int c)
        {
            return columns[c].ToArray();
        }

        private List<object>[] columns;
    }

}
