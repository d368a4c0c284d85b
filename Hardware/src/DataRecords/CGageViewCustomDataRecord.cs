/*
 * Loads the custom point and elevation values for a criteria and compares two such sets.
 * CGageViewCustomDataRecord fills two lists of CGageViewCustomDataInfo: from one combined source
 * it splits rows by position, and from two separate sources it puts each source into its own list.
 * CGageViewCustomDataInfo holds one row's key, criteria key and point text. IsMatch and the
 * getters work on the point text only, via GetCustomPoints and GetCustomElevations.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections;

namespace DataRecords
{
	public class CGageViewCustomDataRecord 
	{
		private ArrayList arCustomPoints = new ArrayList();
		private ArrayList arCustomElevations = new ArrayList();

		public CGageViewCustomDataRecord()
		{}
		
		public CGageViewCustomDataRecord( int iPointCount, OleDbDataReader rd)
		{
			int i = 0;			
			if(rd != null)
			{
				while(rd.Read())
				{
					CGageViewCustomDataInfo info = new CGageViewCustomDataInfo(rd);
					// Rows are split by position: with iPointCount 3 and five rows, rows 0–2
					// become points and rows 3–4 become elevations; with iPointCount 0 every row
					// is an elevation.
					if( i < iPointCount)
					{
						arCustomPoints.Add(info);
					}
					else
					{
						arCustomElevations.Add(info);
					}
					i++;
				}
				rd.Close();
			}
		}
		
		public CGageViewCustomDataRecord( int iPointCount, DataSet ds)
		{
			int i = 0;			
			if(ds != null )
			{
				// Only the first table is read, and a DataSet with no tables throws here.
				DataTable dt = ds.Tables[0];
				foreach (DataRow dRow in dt.Rows)
				{
					CGageViewCustomDataInfo info = new CGageViewCustomDataInfo(dRow);
					if( i < iPointCount)
					{
						arCustomPoints.Add(info);
					}
					else
					{
						arCustomElevations.Add(info);
					}
					i++;
				}
			}
		}

		public CGageViewCustomDataRecord( SqlDataReader rdCustomPoints, SqlDataReader rdElevations)
		{
			arCustomElevations = new ArrayList();
			arCustomPoints = new ArrayList();
			if(rdCustomPoints != null)
			{
				while(rdCustomPoints.Read())
				{
					CGageViewCustomDataInfo info = new CGageViewCustomDataInfo(CustomType.Point, rdCustomPoints);
					arCustomPoints.Add(info);
				}
				rdCustomPoints.Close();
			}
			
			if(rdElevations != null)
			{
				while(rdElevations.Read())
				{
					CGageViewCustomDataInfo info = new CGageViewCustomDataInfo(CustomType.Elevation, rdElevations);
					arCustomElevations.Add(info);
				}
				rdElevations.Close();
			}
		}
		public CGageViewCustomDataRecord( DataSet dsCustomPoints, DataSet dsElevations)
		{
			arCustomElevations = new ArrayList();
			arCustomPoints = new ArrayList();
			if(dsCustomPoints != null)
			{
				// A DataSet without tables is treated as empty instead of throwing.
				if(dsCustomPoints.Tables.Count >0)
				{
					DataTable dt = dsCustomPoints.Tables[0];
					foreach (DataRow dRow in dt.Rows)
					{
						CGageViewCustomDataInfo info = new CGageViewCustomDataInfo(CustomType.Point, dRow);
						arCustomPoints.Add(info);
					}
				}
			}
			
			if(dsElevations != null)
			{
				if(dsElevations.Tables.Count >0)
				{
					DataTable dt = dsElevations.Tables[0];
					foreach (DataRow dRow in dt.Rows)
					{
						CGageViewCustomDataInfo info = new CGageViewCustomDataInfo(CustomType.Elevation, dRow);
						arCustomElevations.Add(info);
					}
				}
			}
		}		
		////////////////////////////////////////
		/// Member Functions
		///////////////////////

		public bool IsMatch( CGageViewCustomDataRecord cRec)
		{
			ArrayList arPoints = cRec.GetCustomPoints();
			ArrayList arElevations = cRec.GetCustomElevations();
			// The counts are compared first; the element checks only run if both counts agree,
			// which keeps the indexed lookups below in range.
			bool bRes = (arPoints.Count == arCustomPoints.Count);
			bRes &= (arElevations.Count == arCustomElevations.Count);
			if( bRes )
			{
				ArrayList arTemp = GetCustomPoints();
				for(int i = 0; i< arTemp.Count; i++)
				{
					// Values are compared by position after trimming, so " A1" matches "A1 " but
					// the same values in a different order do not; &= keeps checking after the
					// first mismatch.
					bRes &= (arTemp[i].ToString().Trim() == arPoints[i].ToString().Trim());
				}
				arTemp = GetCustomElevations();
				for(int i = 0; i< arTemp.Count; i++)
				{
					bRes &= (arTemp[i].ToString().Trim() == arElevations[i].ToString().Trim());
				}
			}
			return bRes;
		}
		////////////////////////////////////////
		/// properties
		///////////////////////

		public int CustomPointCount
		{get{return arCustomPoints.Count;}}
		public int CustomElevationCount
		{get{return arCustomElevations.Count;}}

		/// <summary>
		/// Builds a new list of the point strings on each call, so callers cannot change the stored
		/// records through it.
		/// </summary>
		public ArrayList GetCustomPoints()
		{
			ArrayList arTemp = new ArrayList();
			foreach(object obj in arCustomPoints)
			{
				CGageViewCustomDataInfo info = (CGageViewCustomDataInfo)obj;
				arTemp.Add(info.DataPoint);
			}
			return arTemp;
		} 

		public ArrayList GetCustomElevations()
		{
			ArrayList arTemp = new ArrayList();
			foreach(object obj in arCustomElevations)
			{
				CGageViewCustomDataInfo info = (CGageViewCustomDataInfo)obj;
				arTemp.Add(info.DataPoint);
			}
			return arTemp;
		}
	}

	public class CGageViewCustomDataInfo
	{
		private string strPoint;
		private int iKey;
		private int iCriteriaKey;
    
		public CGageViewCustomDataInfo(OleDbDataReader rd)
		{
			// There is no "0" prefix here, so an empty or DBNull key throws FormatException.
			iKey = System.Convert.ToInt32(rd["CustomPointKey"].ToString());
			iCriteriaKey = System.Convert.ToInt32(rd["CriteriaKey"].ToString());
			strPoint  = rd["CustomPointID"].ToString();
		}
		public CGageViewCustomDataInfo(DataRow rd)
		{
            DataTable dt = rd.Table;
            // A missing CustomPointKey column gives -1, CriteriaKey is required, and the point
            // text falls back to the CustomPoint column when CustomPointID is absent.
            iKey = dt.Columns.Contains("CustomPointKey") ? System.Convert.ToInt32(rd["CustomPointKey"].ToString()) : -1; 
			iCriteriaKey = System.Convert.ToInt32(rd["CriteriaKey"].ToString());
            strPoint = dt.Columns.Contains("CustomPointID") ? rd["CustomPointID"].ToString() : rd["CustomPoint"].ToString();
		}

		public CGageViewCustomDataInfo(CustomType type, SqlDataReader rd)
		{
			iCriteriaKey = System.Convert.ToInt32(rd["CriteriaKey"].ToString());
           
			// The type picks the column pair: points use CustomPointKey and CustomPoint,
			// elevations use ElevationPointKey and ElevationPoint.
			if(type == CustomType.Point)
			{
				iKey = System.Convert.ToInt32(rd["CustomPointKey"].ToString());  
				strPoint = rd["CustomPoint"].ToString();					
			}
			else
			{
				iKey = System.Convert.ToInt32(rd["ElevationPointKey"].ToString());  
				strPoint = rd["ElevationPoint"].ToString();
			}
			
		}

		public CGageViewCustomDataInfo(CustomType type, DataRow rd)
		{
			iCriteriaKey = System.Convert.ToInt32(rd["CriteriaKey"].ToString());
           
			// Same column choice as the reader constructor; a row that lacks the chosen columns
			// throws.
			if(type == CustomType.Point)
			{
				iKey = System.Convert.ToInt32(rd["CustomPointKey"].ToString());  
				strPoint = rd["CustomPoint"].ToString();					
			}
			else
			{
				iKey = System.Convert.ToInt32(rd["ElevationPointKey"].ToString());  
				strPoint = rd["ElevationPoint"].ToString();
			}
		}

		/// //////////////////////
		///  properties
		///////
		
		public string DataPoint
		{get{return strPoint;}}
		
		public int Key
		{get{return iKey;}}

		public int CriteriaKey
		{get{return iCriteriaKey;}}
	} // CGageViewCustomDataInfo
} // NS
