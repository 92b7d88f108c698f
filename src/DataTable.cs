/*
 * Holds result rows as a list of DataRow plus an ordered list of column names; the int indexer
 * returns a row, and AddOneRow maps an array onto those names.
 */
using System;
using System.Collections.Generic;

public class DataTable
{
    
    public DataTable()
    {
        Rows = new List<DataRow>();
        columnName = new List<string>();
    }

    public List<string> columnName { set; get; }
    public List<DataRow> Rows { set; get; }

    public DataRow this [int row] {
        get{
            return Rows [row];
        }
    }

    public void AddOneRow<T>(T[] values)
    {
        // The lengths must match exactly.
        if(values.Length != columnName.Count)
        {
            throw new IndexOutOfRangeException("Array index is out of range");
        }
        DataRow dr = new DataRow();
        for(int i = 0; i < values.Length; i++)
        {
            dr[columnName[i]] = values[i];
        }
        this.Rows.Add(dr);
    }
}
