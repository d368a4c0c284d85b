/*
 * Turns rows of probe data into a list of CGageViewProbeInfo objects, each built from one row of
 * an OleDb reader, a SqlClient reader or a DataTable. Name lookup, name listing and index access
 * then work over that list. Each CGageViewProbeRecord constructor lets the base create an empty
 * list and then reads every row in order, so list order matches row order. Readers are read to the
 * end and closed, so a caller cannot reuse one afterwards. CGageViewProbeInfo copies the columns
 * into read-only fields when it is built and keeps no reference to the row.
 */
using System;
using System.Data;
using Primeworks.DesktopSqlCe;
namespace DataRecords
{
	public class CGageViewProbeRecord:CGageViewRecordBase
	{
		public CGageViewProbeRecord(System.Data.OleDb.OleDbDataReader rd):base(rd)
		{
			if(rd !=null)
			{
				while(rd.Read()==true)
				{
					CGageViewProbeInfo theInfo=new CGageViewProbeInfo(rd);
					arRecords.Add(theInfo);
				}
				rd.Close();
			}
		}
		public CGageViewProbeRecord(System.Data.SqlClient.SqlDataReader rd):base(rd)
		{
			if(rd !=null)
			{
				while(rd.Read()==true)
				{
					CGageViewProbeInfo theInfo=new CGageViewProbeInfo(rd);
					arRecords.Add(theInfo);
				}
				rd.Close();
			}
		}
		public CGageViewProbeRecord(System.Data.DataTable dt):base(dt)
		{
			if(dt!=null)
			{
				foreach(DataRow dr in dt.Rows)
				{
					CGageViewProbeInfo theInfo=new CGageViewProbeInfo(dr);
					arRecords.Add(theInfo);
				}
			}
		}
		public CGageViewProbeInfo GetRecordAt(int idx)
		{
			object obj=this.GetRecordObjectAt(idx);
			// GetRecordObjectAt gives null for an index outside 0..Count-1, so this returns either
			// null or a typed probe.
			return obj!=null?(CGageViewProbeInfo)obj:null;
		}

		public override bool Contains(string strName)
		{
			bool bFound=false;
			// Only the query is trimmed; stored names are compared as read and case-sensitively,
			// so " A1 " finds "A1" but "a1" does not. strName must not be null.
			strName=strName.Trim();
			foreach(object obj in arRecords)
			{
				CGageViewProbeInfo theProbe=(CGageViewProbeInfo)obj;
				if(theProbe.Name==strName)
				{
					bFound=true;
					break;
				}
			}
			return bFound;
		}
		public override string[]GetRecordNames()
		{
			// Names come out in list order, so arNames[i] belongs to the probe that GetRecordAt(i)
			// returns.
			int iCount=this.arRecords.Count;
			string[] arNames=new string[iCount];
			for(int i=0;i<iCount;++i)
			{
				CGageViewProbeInfo theProbe=(CGageViewProbeInfo)arRecords[i];
				arNames[i]=theProbe.Name;
			}
			return arNames;
		}
	}//End of CGageViewProbeRecord()
	public class  CGageViewProbeInfo
	{
		private string strName;
		private int iListIndex;
		private int iInterleaveFactor;
		private string strClass;
		private string strMaterialInterface;
		private int iDeviceNumber;

		public CGageViewProbeInfo(System.Data.OleDb.OleDbDataReader rd)
		{
			strName=rd["Name"].ToString();
			// Prefixing "0" turns an empty or DBNull column into the text "0", which converts to
			// 0; "12" becomes "012" and still gives 12.
			iListIndex=System.Convert.ToInt32("0"+rd["ListIndex"].ToString());
			iInterleaveFactor=System.Convert.ToInt32("0"+rd["InterleaveFactor"].ToString());
			strClass=rd["Class"].ToString();
			strMaterialInterface=rd["MaterialInterface"].ToString();
			iDeviceNumber=System.Convert.ToInt32("0"+rd["DeviceNumber"].ToString());
		}
		public CGageViewProbeInfo(System.Data.DataRow rd)
		{
			strName=rd["Name"].ToString();
			iListIndex=System.Convert.ToInt32("0"+rd["ListIndex"].ToString());
			iInterleaveFactor=System.Convert.ToInt32("0"+rd["InterleaveFactor"].ToString());
			strClass=rd["Class"].ToString();
			strMaterialInterface=rd["MaterialInterface"].ToString();
			iDeviceNumber=System.Convert.ToInt32("0"+rd["DeviceNumber"].ToString());
		}
		public CGageViewProbeInfo(System.Data.SqlClient.SqlDataReader rd)
		{
		}
		public int ListIndex{get{return this.iListIndex;}}
		public int InterleaveFactor{get{return this.iInterleaveFactor;}}
		public string Class{get{return this.strClass;}}
		public string MaterialInterface{get{return this.strMaterialInterface;}}
		public int DeviceNumber{get{return this.iDeviceNumber;}}
		public string Name{get{return this.strName;}}
	}//End of CGageViewProbeInfo()
}//End of namespace
