/*
 * Turns query results into in-memory comment objects. CGageViewCommentRecord reads an OLE DB
 * reader, a DataTable or a SQL reader row by row, builds one CGageViewCommentInfo per row, and
 * appends it to the arRecords list it inherits from CGageViewRecordBase.
 * CGageViewCommentListRecord does the same for CGageViewCommentListInfo objects, keeping them in
 * its own list. Each reader-based constructor reads its reader to the end and then closes it, so
 * the reader cannot be reused afterwards. Integer columns are parsed after a "0" is put in front,
 * so an empty or DBNull value becomes 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Collections;

namespace DataRecords
{
	public class CGageViewCommentRecord : CGageViewRecordBase
	{
		public CGageViewCommentRecord()
		{}
		
		public CGageViewCommentRecord(OleDbDataReader rd)
            : base(rd)
		{
			// A null reader leaves the record empty; otherwise every remaining row is consumed.
			if(rd != null)
			{
				while(rd.Read())
				{
					CGageViewCommentInfo info = new CGageViewCommentInfo(rd);
					arRecords.Add(info);
				}
				rd.Close();
			}
		}
		public CGageViewCommentRecord(DataTable dt)
            : base(dt)
		{
            // A null table leaves the record empty.
            if (dt != null)
            {
                foreach (DataRow drow in dt.Rows)
                {
                    CGageViewCommentInfo info = new CGageViewCommentInfo(drow);
                    arRecords.Add(info);
                }
            }
		}
		public CGageViewCommentRecord(SqlDataReader rd)
            : base(rd)
		{
			if(rd != null)
            {
                while(rd.Read())
                {
                    CGageViewCommentInfo info= new CGageViewCommentInfo(rd);
                    arRecords.Add(info);
                }
                rd.Close();
            }
		}
		////////////////////////////////////////
		/// Member Functions
		///////////////////////
		///
		protected CGageViewCommentInfo GetRecordAt(int idx)
        {
            object oRecord = GetRecordObjectAt(idx);
            // Returns null whenever GetRecordObjectAt returns null; any other object is cast, so
            // the list must hold only CGageViewCommentInfo.
            return (oRecord != null ? (CGageViewCommentInfo)oRecord : null);
        }

		/// <summary>
		/// Trims only the argument, not the stored names, and compares them exactly and
		/// case-sensitively. A null strName throws at Trim, and the first match ends the search.
		/// </summary>
		public override bool Contains(string strName)
		{
			bool bRes = false;
			strName = strName.Trim();
			foreach (Object o in arRecords)
			{
				CGageViewCommentInfo info = (CGageViewCommentInfo)o;
				if(info.Name == strName)
				{
					bRes = true;
					break;
				}
			} // foreach
			return bRes;
		}
	} // class CGageViewCommentRecord


	public class CGageViewCommentInfo
	{
		private int m_iKey = 0;
		private int m_iListKey = 0;
		private string m_strName;
		private string m_strDescription;

		public CGageViewCommentInfo()
		{}
		
		public CGageViewCommentInfo(OleDbDataReader rd)
		{
			// Prefixing "0" turns an empty value into "0" → 0 and "12" into "012" → 12; a value
			// such as "-5" becomes "0-5" and throws FormatException.
			m_iKey  = System.Convert.ToInt32("0" + rd["CommentKey"].ToString());
			m_iListKey = System.Convert.ToInt32("0" + rd["CommentListKey"].ToString());
			m_strName = rd["CommentID"].ToString();
			m_strDescription =rd["CommentDescription"].ToString();
		}
		public CGageViewCommentInfo(DataRow dr)
		{
			// Each column is optional; a missing key column gives 0 and a missing text column
			// gives an empty string.
			m_iKey  = dr.Table.Columns.Contains("CommentKey") ? System.Convert.ToInt32("0" + dr["CommentKey"].ToString()) : 0;
            m_iListKey = dr.Table.Columns.Contains("CommentListKey")? System.Convert.ToInt32("0" + dr["CommentListKey"].ToString()) : 0 ;
            m_strName = dr.Table.Columns.Contains("CommentID") ? dr["CommentID"].ToString() : "";
            m_strDescription = dr.Table.Columns.Contains("CommentDescription") ? dr["CommentDescription"].ToString() : "";
		}

		public CGageViewCommentInfo(SqlDataReader rd)
		{}

		public CGageViewCommentInfo(string strName, string strDescription)
		{
			m_strName = strName;
			m_strDescription = strDescription;
		}

		public string Name
		{
			get{return m_strName;}
		}
		public string Description
		{
			get{return m_strDescription;}
		}
		public int Key
		{
			get{return m_iKey;}
		}
		public int ListKey
		{
			get{return m_iListKey;}
		}
		
		/// <summary>
		/// The keys match the column names read by the constructors; Key is not included, and the
		/// list key comes from the argument and is stored as a string.
		/// </summary>
		public Hashtable GetHashtable(int iCommentListKey)
		{
			Hashtable ht = new Hashtable();
			ht.Add("CommentListKey", iCommentListKey.ToString());
			ht.Add("CommentID", Name);
			ht.Add("CommentDescription", Description);
			return ht;
		}
	} // class CGageViewCommentInfo


	public class CGageViewCommentListRecord
	{
		private ArrayList arRecords = new ArrayList();
		public CGageViewCommentListRecord()
		{}

		public CGageViewCommentListRecord(OleDbDataReader rd)
		{
			arRecords = new ArrayList();
			if(rd != null)
			{
				while(rd.Read())
				{
					CGageViewCommentListInfo info = new CGageViewCommentListInfo(rd);
					arRecords.Add(info);
				}
				rd.Close();
			}
		}

		public CGageViewCommentListRecord(DataTable dt)
		{
			arRecords = new ArrayList();
			// Unlike the reader constructors, there is no null check here, so dt must not be null.
			foreach (DataRow dRow in dt.Rows)
			{
				CGageViewCommentListInfo info = new CGageViewCommentListInfo(dRow);
				arRecords.Add(info);
			}
		}

		public CGageViewCommentListRecord(SqlDataReader rd)
		{
			arRecords = new ArrayList();
			if(rd != null)
			{
				while(rd.Read())
				{
					CGageViewCommentListInfo info = new CGageViewCommentListInfo(rd);
					arRecords.Add(info);
				}
				rd.Close();
			}
		}

		////////////////////////////////////////
		/// Member Functions
		///////////////////////
		///

		public ArrayList GetCommentListRecords()
		{return arRecords;}
		
		/// <summary>
		/// An index at or past Count returns null; a negative index throws from ArrayList.
		/// </summary>
		public CGageViewCommentListInfo GetCommentListRecordAt(int idx)
		{
			CGageViewCommentListInfo info = null;
			if( idx < arRecords.Count)
			{
				info = (CGageViewCommentListInfo)arRecords[idx];
			}
			return info;
		}
		public int Count
		{get{return arRecords.Count;}}

	} // CGageViewCommentListRecord
	
	public class CGageViewCommentListInfo
	{
		private string strName;
		private string strDescription;
		private int iKey;
		private bool bDefault;

		public CGageViewCommentListInfo(OleDbDataReader rd)
		{
			strName = rd["CommentListID"].ToString() ; 
			strDescription = rd["CommentListDescription"].ToString();
			// DefaultFlag text must parse as a boolean ("True" or "False" in any case); any other
			// value throws FormatException.
			bDefault = System.Convert.ToBoolean(rd["DefaultFlag"].ToString());
			iKey = System.Convert.ToInt32("0" + rd["CommentListKey"].ToString());
		}
        public CGageViewCommentListInfo(DataRow dr)
        {
            // When the comment-list columns are absent, the name comes from Memo and the key from
            // ReadingKey, so a reading table can also be loaded as a list.
            strName = dr.Table.Columns.Contains("CommentListID") ? dr["CommentListID"].ToString() : dr["Memo"].ToString();
            strDescription = dr.Table.Columns.Contains("CommentListDescription") ? dr["CommentListDescription"].ToString() : "";
            bDefault = dr.Table.Columns.Contains("DefaultFlag") ? System.Convert.ToBoolean(dr["DefaultFlag"].ToString()) : false; ;
            iKey = dr.Table.Columns.Contains("CommentListKey") ? System.Convert.ToInt32("0" + dr["CommentListKey"].ToString()) : System.Convert.ToInt32("0" + dr["ReadingKey"].ToString());
        }
        /// <summary>
        /// Reads only Memo and ReadingKey; Description stays null and IsDefault stays false.
        /// </summary>
        public CGageViewCommentListInfo(SqlDataReader rd)
        {
            strName = rd["Memo"].ToString();
            iKey = System.Convert.ToInt32("0" + rd["ReadingKey"].ToString());
        }

		public string Name
		{ get{return strName;}}
		
		public string Description
		{get{return strDescription;}}
		public bool IsDefault
		{get{return bDefault;}}
		public int Key
		{get{return iKey;}}
	}

} // Ns
