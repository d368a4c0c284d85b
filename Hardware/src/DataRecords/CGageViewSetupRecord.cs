/*
 * Builds a list of CGageViewSetupInfo entries from reader or DataTable rows, and lets callers add
 * a setup by name or test whether a name is present.
 */
using System;
using System.Data;
using Primeworks.DesktopSqlCe;
namespace DataRecords
{
	public class CGageViewSetupRecord:CGageViewRecordBase
	{
		public CGageViewSetupRecord():base()
		{

		}
		public CGageViewSetupRecord(System.Data.OleDb.OleDbDataReader rd):base(rd)
		{
			if(rd !=null)
			{
				while(rd.Read()==true)
				{
					arRecords.Add(new CGageViewSetupInfo(rd));
				}
				// The reader is read to the end and then closed here, so the caller must not use
				// it again.
				rd.Close();
			}
		}
		public CGageViewSetupRecord(System.Data.DataTable dt):base(dt)
		{
			foreach(DataRow dr in  dt.Rows)
			{
				arRecords.Add(new CGageViewSetupInfo(dr));
			}
		}
		public CGageViewSetupRecord(System.Data.SqlClient.SqlDataReader rd):base(rd)
		{
		}

		public CGageViewSetupInfo GetRecordAt(int idx)
		{
			
			object obj=this.GetRecordObjectAt(idx);
			return obj!=null?(CGageViewSetupInfo)obj:null;
		}

		public override bool Contains(string strName)
		{
			bool bFound=false;
			// Only the query is trimmed; stored names must match it exactly and case-sensitively.
			strName=strName.Trim();
			foreach(object obj in arRecords)
			{
				CGageViewSetupInfo theSetup=(CGageViewSetupInfo)obj;
				if(theSetup.Name==strName)
				{
					bFound=true;
					break;
				}
			}
			return bFound;
		}
		public override void Add(string strName)
		{
			// The new entry has only a name, so Contains finds it at once while its Key stays 0.
			arRecords.Add(new CGageViewSetupInfo(strName));
		}
	}//End CGageViewSetupRecord()
}//End of namespace
