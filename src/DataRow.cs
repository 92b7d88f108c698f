/*
 * A string-keyed dictionary for one result row: its indexer returns null for a missing column
 * instead of throwing, and its setter adds or overwrites the entry.
 */
using System.Collections.Generic;

public class DataRow : Dictionary<string, object>
{

    public DataRow()
    {        
    }

    public new object this [string column] {
        get{
            if(this.ContainsKey(column))
            {
                return base [column];
            }
            else
            {
                return null;
            }
        }
        set
        {
            if (this.ContainsKey(column))
			{
                base[column] = value;
			}
			else
			{
                this.Add(column, value);
            }
        }
    }
}
