/*
 * Builds a list of dataset or probe descriptors from a SQL reader or a DataTable and offers
 * lookups over it by key, name and position. CGageViewDatasetRecord adds one CGageViewDatasetInfo
 * per row to the inherited arRecords and ORs each row's metric flag into its own.
 * CGageViewDatasetInfo maps a row's columns onto its fields, choosing between probe columns and
 * two dataset column layouts. Every lookup scans arRecords in order and stops at the first match.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using ObtaLio;

namespace DataRecords
{
    public class CGageViewDatasetRecord : CGageViewRecordBase
    {
        /// <summary>
        /// Set only by the DataTable constructor, so lists built from a reader report false.
        /// </summary>
        private bool bIsProbe = false;
        private bool bMetric = false;

        public CGageViewDatasetRecord()
        { }

        public CGageViewDatasetRecord(SqlDataReader rd)
            : base(rd)
        {
            if (rd != null)
            {
                // Reads every remaining row, then closes the reader, so the caller cannot reuse it
                // afterwards.
                while (rd.Read())
                {
                    CGageViewDatasetInfo info = new CGageViewDatasetInfo(rd);
                    // The flag is set if any row uses metric units. This constructor's info
                    // objects always report false.
                    bMetric |= info.IsMetricUntis;
                    arRecords.Add(info);
                }
                rd.Close();
            }
        }
        public CGageViewDatasetRecord(DatasetTypes eType, DataTable dt)
            : base(dt)
        {
            string strName = dt.TableName;
            // Any type other than Thickness is treated as a probe list.
            bIsProbe = (eType == DatasetTypes.Thickness ? false : true);
            // One info per row, kept in table row order, which is the order the index lookups
            // count in.
            foreach (DataRow dRow in dt.Rows)
            {
                CGageViewDatasetInfo info = new CGageViewDatasetInfo(bIsProbe, dRow);
                bMetric |= info.IsMetricUntis;
                arRecords.Add(info);
            }
        }
        ////////////////////////////////////////
        /// Member Functions
        ///////////////////////
        public CGageViewDatasetInfo GetRecordAt(int idx)
        {
            object oRecord = GetRecordObjectAt(idx);
            // The cast throws InvalidCastException if the stored object is not a
            // CGageViewDatasetInfo; null from the base passes through as null.
            return (oRecord != null ? (CGageViewDatasetInfo) oRecord : null); 
        }

        public int GetDatasetRecordIndex(int iDatasetKey)
        {
            // An unknown key also returns 0, so a miss cannot be told apart from the first record.
            int idx = 0; // default is ZERO (probe)
            int i = 0;
            foreach (Object o in arRecords)
            {
                CGageViewDatasetInfo info = (CGageViewDatasetInfo)o;
                // First match wins on duplicate keys: with keys 7, 12, 12, looking up 12 returns
                // 1.
                if (info.Key == iDatasetKey)
                {
                    idx = i;
                    break;
                }
                i++;
            }
            return idx;
        }

        public int GetDatasetRecordIndex(string strDataset)
        {
            int idx = 0; // default is ZERO (probe)
            int i = 0;
            foreach (Object o in arRecords)
            {
                CGageViewDatasetInfo info = (CGageViewDatasetInfo)o;
                // The comparison is exact and case-sensitive and does not trim, unlike Contains,
                // and an unknown name also returns 0.
                if (info.Name == strDataset)
                {
                    idx = i;
                    break;
                }
                i++;
            }
            return idx;
        }

        public bool IsProbeList
        {
            get{ return bIsProbe; }
        }

        public bool IsGetMetrciUnits
        {
            get{ return bMetric; }
        }

        public override bool Contains(string strName)
        {
            bool bRes = false;
            // Only the argument is trimmed, not the stored names, and a null argument throws
            // NullReferenceException here.
            strName = strName.Trim();
            foreach (Object o in arRecords)
            {
                CGageViewDatasetInfo info = (CGageViewDatasetInfo)o;
                if (info.Name == strName)
                {
                    bRes = true;
                    break;
                }
            } // foreach
            return bRes;
        }
	} // class CGageViewDatasetRecord


	public class CGageViewDatasetInfo
	{
		private string strName;
		private string strDescription;
        private int iDatasetKey;
		private int iCriteriaKey;
		private int iModeKey;
        private bool bMetricUnits;
        private bool bIsProbe;
        private object oRecords;
        
		/// <summary>
		/// Each key column is converted through its text, so a value that is not a whole number
		/// throws FormatException.
		/// </summary>
		public CGageViewDatasetInfo(SqlDataReader rd)
		{
			strName = rd["Name"].ToString() ; 
			strDescription = rd["Description"].ToString();
			iDatasetKey = System.Convert.ToInt32(rd["DataSetKey"].ToString());
			iCriteriaKey = System.Convert.ToInt32(rd["CriteriaKey"].ToString());
			iModeKey = System.Convert.ToInt32(rd["ModeKey"].ToString());
            bIsProbe = false;
            bMetricUnits = false;
		}

        public CGageViewDatasetInfo(bool bProbe, DataRow dr)
        {
            bIsProbe = bProbe;
            DataTable dt = dr.Table;
            // The probe branch never sets iDatasetKey, so every probe entry has Key 0.
            if (bProbe)
            {
                strName = dr["Description"].ToString();
                strDescription = "";
                // Probe rows use ProbeTypeKey for both the criteria key and the mode key.
                iCriteriaKey = PanConvert.ToInt32(dr["ProbeTypeKey"]);
                iModeKey = PanConvert.ToInt32(dr["ProbeTypeKey"]);
                bMetricUnits = false;
            }
            else
            {
                // Two column layouts are supported: Name/Description/ModeKey, or
                // DataSetID/DataSetDescription/DataSetModeKey.
                strName = dt.Columns.Contains("Name") ? dr["Name"].ToString() : dr["DataSetID"].ToString();
                strDescription = dt.Columns.Contains("Description") ? dr["Description"].ToString() : dr["DataSetDescription"].ToString();
                iCriteriaKey = PanConvert.ToInt32(dr["CriteriaKey"]);
                iModeKey = dt.Columns.Contains("ModeKey") ? PanConvert.ToInt32(dr["ModeKey"]) : PanConvert.ToInt32(dr["DataSetModeKey"]);
                iDatasetKey = PanConvert.ToInt32(dr["DataSetKey"]);
                // Convert.ToBoolean on the text accepts only True or False in any case; other text
                // throws FormatException.
                bMetricUnits = dt.Columns.Contains("MetricUnits") ? System.Convert.ToBoolean(dr["MetricUnits"].ToString()) : false;
            }
        }

		public string Name
		{get{return strName;}}
		public string Description
		{get{return strDescription;}}
		public int ModeKey
		{get{return iModeKey;}}
		public int Key
		{get{return iDatasetKey;}}
		public int CriteriaKey
		{get{return iCriteriaKey;}}
		public bool IsMetricUntis
		{get{return bMetricUnits;}}
		public bool IsProbe
		{get{return bIsProbe;}}
        /// <summary>
        /// Not set anywhere in this code; it holds whatever object a caller attaches to this
        /// dataset.
        /// </summary>
        public object DataRecords
        {
            get { return oRecords; }
            set { oRecords = value; }
        }

} // CGageViewDatasetInfo

} // NS
