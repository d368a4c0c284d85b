/*
 * Builds a list of CGageViewSurveyInfo entries from readers or a DataTable and tracks whether any
 * entry carries an OEM type. Each constructor reads every row in order, ORs that entry's OEMType
 * test into bOem and appends the entry. As a result, ContainsOEMFile becomes true as soon as one
 * entry has a non-zero OEM type. Reader sources are read to the end and closed.
 */
using System;
using System.Data;
using Primeworks.DesktopSqlCe;

namespace DataRecords
{
	public class CGageViewSurveyRecord:CGageViewRecordBase
	{
		private bool bOem=false;
		public CGageViewSurveyRecord():base()
		{

		}
		public CGageViewSurveyRecord(System.Data.OleDb.OleDbDataReader rd):base(rd)
		{
			if(rd !=null)
			{
				while(rd.Read()==true)
				{
					CGageViewSurveyInfo theInfo=new CGageViewSurveyInfo(rd);
					bOem|=(theInfo.OEMType!=0);
					arRecords.Add(theInfo);
				}
				rd.Close();
			}
		}
		public CGageViewSurveyRecord(System.Data.SqlClient.SqlDataReader rd):base(rd)
		{
			this.bOem=false;
			if(rd !=null)
			{
				while(rd.Read()==true)
				{
					CGageViewSurveyInfo theInfo=new CGageViewSurveyInfo(rd);
					bOem|=(theInfo.OEMType!=0);
					arRecords.Add(theInfo);
				}
				rd.Close();
			}
		}
		public CGageViewSurveyRecord(Primeworks.DesktopSqlCe.SqlCeDataReader rd):base(rd)
		{
			if(rd!=null)
			{
				while(rd.Read()==true)
				{
					CGageViewSurveyInfo theInfo=new CGageViewSurveyInfo(rd);
					bOem|=(theInfo.OEMType!=0);
					arRecords.Add(theInfo);
				}
				rd.Close();
			}
		}
		public CGageViewSurveyRecord(System.Data.DataTable dt):base(dt)
		{
			if(dt!=null)
			{
				// A table name containing "Probe", matched case-sensitively, sends every row to
				// the probe constructor; any other name uses the column-aware one.
				bool bProbe=dt.TableName.IndexOf("Probe")>-1;
				foreach(DataRow dr in dt.Rows)
				{
					CGageViewSurveyInfo theInfo= bProbe?new CGageViewSurveyInfo(bProbe,dr):new CGageViewSurveyInfo(dt.Columns,dr);
					bOem|=(theInfo.OEMType!=0);
					arRecords.Add(theInfo);
				}
			}
		}

		public CGageViewSurveyInfo GetRecordAt(int idx)
		{
			object obj=this.GetRecordObjectAt(idx);
			return obj!=null?(CGageViewSurveyInfo)obj:null;
		}
		public bool ContainsOEMFile{get{return bOem;}}
		/// <summary>
		/// Renames only the first entry whose name matches exactly. With no match nothing changes,
		/// and the new name is not checked against the other entries.
		/// </summary>
		public void RenameSurvey(string strOldName,string strNewName)
		{
			foreach(object obj in arRecords)
			{
				CGageViewSurveyInfo theInfo=(CGageViewSurveyInfo)obj;
				if(theInfo.Name==strOldName)
				{
					theInfo.Name=strNewName;
					break;
				}
			}
		}

		public override bool Contains(string strName)
		{
			bool bFound=false;
			// Only the query is trimmed before the case-sensitive comparison.
			strName=strName.Trim();
			foreach(object obj in arRecords)
			{
				CGageViewSurveyInfo theSurvey=(CGageViewSurveyInfo)obj;
				if(theSurvey.Name==strName)
				{
					bFound=true;
					break;
				}
			}
			return bFound;
		}

	}//End of CGageViewSurveyRecord()
}//End of namespace
