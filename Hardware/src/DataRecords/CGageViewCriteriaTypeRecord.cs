/*
 * Builds lookup lists of criteria types and holds one set of criteria settings.
 * CGageViewCriteriaTypeRecord creates a CGageViewCriteriaTypeInfo for each Hashtable entry,
 * DataTable row or SQL reader row, and adds it to the inherited arRecords in source order. It also
 * collects each key in arKey, which is sorted once loading finishes. CGageViewCriteriaRecord wraps
 * exactly one CGageViewCriteriaInfo parsed from a Hashtable of named values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections;

namespace DataRecords
{
	public class CGageViewCriteriaTypeRecord : CGageViewRecordBase
	{
		/// <summary>
		/// Sorted keys, kept separately so that arRecords keeps its load order.
		/// </summary>
		private ArrayList arKey = new ArrayList();
		
		public CGageViewCriteriaTypeRecord()
		{}

		public CGageViewCriteriaTypeRecord(Hashtable ht)
            : base(ht)
		{
			// Hashtable enumeration order is unspecified, so arRecords is in no particular order
			// here, while arKey is sorted below.
			IDictionaryEnumerator ie = ht.GetEnumerator();
			while(ie.MoveNext())
			{
				CGageViewCriteriaTypeInfo info = new CGageViewCriteriaTypeInfo(ie);
				arKey.Add(info.Key);
				arRecords.Add(info);
			}
			// sort
			arKey.Sort();
		}

		public CGageViewCriteriaTypeRecord(DataTable dt)
		{
			foreach (DataRow dRow in dt.Rows)
			{
				CGageViewCriteriaTypeInfo info = new CGageViewCriteriaTypeInfo(dRow);
				arKey.Add(info.Key);
				arRecords.Add(info);
			}
			arKey.Sort();
		}
		
		public CGageViewCriteriaTypeRecord(SqlDataReader rd)
        
		{
			if(rd != null)
			{
                try
                {
                    while (rd.Read())
                    {
                        CGageViewCriteriaTypeInfo info = new CGageViewCriteriaTypeInfo(rd);
                        arKey.Add(info.Key);
                        arRecords.Add(info);
                    }
                    rd.Close();
                    // sort
                    arKey.Sort();
                }catch
                {
                    // Any read or parse failure closes the reader and is swallowed; rows added
                    // before the failure are kept, but arKey is then left unsorted.
                    if(rd != null) rd.Close();
                }
			}
		}
		////////////////////////////////////////
		/// Member Functions
		///////////////////////

		public ArrayList GetKeys()
		{return arKey;}

		/// <summary>
		/// Linear search that returns the first record with this key, or null if there is none.
		/// </summary>
		public CGageViewCriteriaTypeInfo GetRecordWithKey(int ikey)
		{
			CGageViewCriteriaTypeInfo info = null;
			foreach(object obj in arRecords)
			{
				CGageViewCriteriaTypeInfo rec = (CGageViewCriteriaTypeInfo)obj;
				if( rec.Key == ikey)
				{
					info = rec;
					break;
				}
			}
			return info;
		}

        public CGageViewCriteriaTypeInfo GetRecordAt(int idx)
        {
            object oRecord = GetRecordObjectAt(idx);
            return (oRecord != null ? (CGageViewCriteriaTypeInfo) oRecord : null);
        }
	}

	public class CGageViewCriteriaTypeInfo
	{
		private int iKey;
		private string strDescription;

		public CGageViewCriteriaTypeInfo(System.Collections.IDictionaryEnumerator ie)
		{
			// The entry key must be text that converts to an integer; for a pair such as 3 →
			// "Thickness", Key is 3.
			iKey = System.Convert.ToInt32(ie.Key.ToString());
			strDescription = ie.Value.ToString();
		}

		public CGageViewCriteriaTypeInfo(SqlDataReader rd)
		{
            // Exceptions are swallowed, so a bad row keeps Key 0 and a null Description, or the
            // parsed key with a null Description if only the text read fails.
            try
            {
                iKey = System.Convert.ToInt32(rd["CriteriaTypeKey"].ToString());
                strDescription = rd["Description"].ToString();
            }catch
            {}
		}
		public CGageViewCriteriaTypeInfo(DataRow rd)
		{
            try
            {
                iKey = System.Convert.ToInt32(rd["CriteriaTypeKey"].ToString());
                if (rd.Table.Columns.Contains("Description")) strDescription = rd["Description"].ToString();
                // When the row has both columns, CriteriaCode is assigned last, so it replaces
                // Description.
                if (rd.Table.Columns.Contains("CriteriaCode")) strDescription = rd["CriteriaCode"].ToString();
            }
            catch
            { }
		}

		public int Key
		{get{return iKey;}}
		
		public string Description
		{get{return strDescription;}}
	}

	public class CGageViewCriteriaRecord 
	{
		private ArrayList arRecords = new ArrayList();

		public CGageViewCriteriaRecord(Hashtable ht)
		{
			arRecords = new ArrayList();
			CGageViewCriteriaInfo info = new CGageViewCriteriaInfo(ht);
			arRecords.Add(info);
		}
		public ArrayList GetRecords()
		{return arRecords;}
		
		/// <summary>
		/// An index at or past the count returns null; since the constructor adds exactly one
		/// entry, only index 0 returns a value.
		/// </summary>
		public CGageViewCriteriaInfo GetRecordAt(int idx)
		{
			CGageViewCriteriaInfo info = null;
			if( idx < arRecords.Count)
			{
				info = (CGageViewCriteriaInfo)arRecords[idx];
			}
			return info;
		}
	} // class CGageViewCriteriaRecord 
	
	public class CGageViewCriteriaInfo
	{
		private int iCriteriaTypeKey;
		private string strPrefix;
		private string strStartColumn;
		private string strEndColumn;
		private string strStartRow;
		private string strEndRow;
		private string strStartPoint;
		private string strEndPoint;
		private string strStartTube;
		private string strEndTube;
		private int iCustomPointCount;
		private int iElevationCount;
		private int iFirstIncrement;
		private int iSecondIncrement;
		private int iPattern;
		private int iIncrementStep;
		private ArrayList arCustomPoints;
		private ArrayList arElevations;
		

		public CGageViewCriteriaInfo()
		{}
		
		/// <summary>
		/// Every key read here must be present: a missing one yields null and throws at ToString,
		/// and each numeric value must convert to an integer.
		/// </summary>
		public CGageViewCriteriaInfo(Hashtable ht)
		{
			strPrefix = ht["Prefix"].ToString();
			iCriteriaTypeKey = System.Convert.ToInt32(ht["CriteriaType"].ToString());
			strStartColumn  = ht["StartColumnID"].ToString();
			strEndColumn  = ht["EndColumnID"].ToString();
			strStartRow  = ht["StartRowID"].ToString();
			strEndRow  = ht["EndRowID"].ToString();
			strStartPoint  = ht["StartPointID"].ToString();
			strEndPoint  = ht["EndPointID"].ToString();
			strStartTube  = ht["StartTubeID"].ToString();
			strEndTube  = ht["EndTubeID"].ToString();
			iCustomPointCount  = System.Convert.ToInt32(ht["CustomPointCount"].ToString());
			iElevationCount = System.Convert.ToInt32(ht["ElevationCount"].ToString());
			iFirstIncrement  = System.Convert.ToInt32(ht["FirstIncrementBy"].ToString());
			iSecondIncrement  = System.Convert.ToInt32(ht["SecondIncrementBy"].ToString());
			iPattern  = System.Convert.ToInt32(ht["PatternType"].ToString());
			iIncrementStep  = System.Convert.ToInt32(ht["IncrementStep"].ToString());
			// The two lists are cast and stored as given, not copied, and may be null.
			arCustomPoints  = (ArrayList)ht["CustomPointArray"];
			arElevations = (ArrayList)ht["CustomElevationArray"];
		}
	}

} // NS
