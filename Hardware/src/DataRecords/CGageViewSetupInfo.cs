/*
 * Holds one setup's key, name and probe type, copied from a reader or a DataRow, or just a name
 * when CGageViewSetupRecord.Add creates it.
 */
using System;
namespace DataRecords
{
	public class CGageViewSetupInfo
	{		
		private int iKey;
		private string strName;
		private string strProbe;
		/// <summary>
		/// A setup made from a name alone keeps Key at 0 and ProbeType at null.
		/// </summary>
		public CGageViewSetupInfo(string strSetupName)
		{
			strName=strSetupName;
		}
		public CGageViewSetupInfo(System.Data.OleDb.OleDbDataReader rd)
		{
			// The "0" prefix makes an empty key column "0", so it converts to 0.
			iKey=System.Convert.ToInt32("0"+rd["TransducerListKey"].ToString());
			strName=rd["TransducerListID"].ToString();
			strProbe=rd["ProbeType"].ToString();
		}
		public CGageViewSetupInfo(System.Data.DataRow dr)
		{
			iKey=ObtaLio.PanConvert.ToInt32("0"+dr["TransducerListKey"].ToString());
			strName=dr["TransducerListID"].ToString();
			strProbe=dr["ProbeType"].ToString();
		}
		public CGageViewSetupInfo(System.Data.SqlClient.SqlDataReader rd)
		{
		}
		public string Name{get{return strName;}}
		public int Key{get{return this.iKey;}}
		public string ProbeType{get{return this.strProbe;}}
	}//End of CGageViewSetupInfo()
}//End of namespace
