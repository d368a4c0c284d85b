/*
 * Holds one survey's keys, names, date text and flags, filled from whichever source delivered it:
 * an OleDb, SqlClient or SqlCe reader, a probe row, or a DataTable row whose set of columns
 * varies. Each constructor maps its own column names onto the same fields. Date and Time both cut
 * the single strDtg text at its first space, so the constructors shape that text as date, space,
 * time. Probe rows set bIsProbe, which makes Date return an empty string.
 */
using System;
using System.Data;
using System.Media;

using MellaRa;
using Primeworks.DesktopSqlCe;
using ObtaLio;
namespace DataRecords
{
	public class CGageViewSurveyInfo
	{
		public int iSurveyKey;
		public int iDataSetKey;
		public int iCriteriaKey;
		public int iCommentListKey;
		public int iTransducerListKey;
		public string strFtpVersion;
		public string strName;
		public string strDescription;
		public string strDtg;
		public string strInspectorID;
		public string strLocationNote;
		public string strMode;
		public bool bIsProbe;
		public bool bEraseProtection;
		public int iSavedReadings=-1;
        /// <summary>
        /// Stays FACTORY unless the source supplies an OemType value that converts.
        /// </summary>
        private OEM_LIST eOem = OEM_LIST.FACTORY;
		public CGageViewSurveyInfo()
		{
		}
		public CGageViewSurveyInfo(System.Data.OleDb.OleDbDataReader rd)
		{
			iSurveyKey=ObtaLio.PanConvert.ToInt32("0"+rd["SurveyKey"].ToString());
			iDataSetKey=ObtaLio.PanConvert.ToInt32("0"+rd["DataSetKey"].ToString());
			iCriteriaKey=ObtaLio.PanConvert.ToInt32("0"+rd["CriteriaKey"].ToString());
			iCommentListKey=ObtaLio.PanConvert.ToInt32("0"+rd["CommentListKey"].ToString());
			iTransducerListKey=ObtaLio.PanConvert.ToInt32("0"+rd["TransducerListKey"].ToString());
			strName=rd["SurveyID"].ToString();
			strDescription=rd["SurveyDescription"].ToString();
			strDtg=rd["SurveyDate"].ToString();
			strInspectorID=rd["InspectorID"].ToString();
			strLocationNote=rd["LocationNote"].ToString();
			strMode=rd["SurveyMode"].ToString();
			// Convert.ToBoolean on text accepts "True" or "False" in any case and throws on any
			// other text.
			bEraseProtection=Convert.ToBoolean(rd["EraseProtection"].ToString());
			bIsProbe=false;
		}
		public CGageViewSurveyInfo(System.Data.SqlClient.SqlDataReader rd)
		{
			iSurveyKey=ObtaLio.PanConvert.ToInt32("0"+rd["SurveyKey"].ToString());
			strName=rd["SurveyName"].ToString();
			strDescription=rd["SurveyDescription"].ToString();
			strInspectorID=rd["InspectorId"].ToString();
			strDtg=rd["SurveyDate"].ToString();
			bEraseProtection=ObtaLio.PanConvert.ToBoolean(rd["EraseProtection"]);
			strLocationNote=rd["LocNt"].ToString();
			iDataSetKey=ObtaLio.PanConvert.ToInt32("0"+rd["DataSetKey"].ToString());
            // If OemType is missing or does not convert, the exception is swallowed and eOem keeps
            // its default.
            try
            {
                this.eOem = (OEM_LIST)ObtaLio.PanConvert.ToInt32(rd["OemType"]);
            }
            catch
            {
            }
			bIsProbe=false;
		}
		public CGageViewSurveyInfo(Primeworks.DesktopSqlCe.SqlCeDataReader rd)
		{
			iSurveyKey=ObtaLio.PanConvert.ToInt32("0"+rd["SurveyKey"].ToString());
			strName=rd["SurveyName"].ToString();
			strDescription=rd["Description"].ToString();
			// FileType is optional in this source, so its presence is checked before reading it.
			// When it is present, its enum name with underscores turned to hyphens is appended in
			// brackets; a name X_Y turns "Wall" into "Wall (X-Y)".
			if(ReaderContainsColumn(rd,"FileType"))
			{
				SavedDataMode eMode=(SavedDataMode)ObtaLio.PanConvert.ToInt32(rd["FileType"]);		
				this.strDescription +=" ("+eMode.ToString().Replace("_","-")+")";
			}
			strInspectorID=rd["InspectorId"].ToString();
			strDtg=rd["SurveyDate"].ToString();
			bEraseProtection=ObtaLio.PanConvert.ToBoolean(rd["EraseProtection"]);
			strLocationNote=rd["LocNt"].ToString();
			bIsProbe=false;
		}
		/// <summary>
		/// Scans the reader's field names one by one with exact, case-sensitive comparison and
		/// returns false when none matches.
		/// </summary>
		private bool ReaderContainsColumn(Primeworks.DesktopSqlCe.SqlCeDataReader rd,string strName)
		{
			bool bFound=false;
			for(int i=0;i<rd.FieldCount;++i)
			{
				if(rd.GetName(i)==strName)
				{
					bFound=true;
					break;
				}
			}

			return bFound;
		}
		public CGageViewSurveyInfo(bool bProbe,System.Data.DataRow dr)
		{
			bIsProbe=bProbe;
			if(bProbe)
			{
				// Probe rows reuse the survey fields: the probe key goes into SurveyKey and the
				// probe type key into iDataSetKey.
				this.iSurveyKey=ObtaLio.PanConvert.ToInt32("0"+dr["ProbeKey"].ToString());
				this.iDataSetKey=ObtaLio.PanConvert.ToInt32("0"+dr["ProbeTypeKey"].ToString());						
				this.strName=dr["Name"].ToString();
				// An empty date gives no space to split at, so Time also returns "".
				this.strDtg="";
			}
		}
		public CGageViewSurveyInfo(System.Data.DataColumnCollection dcc,System.Data.DataRow dr)
		{
			
			// SurveyKey, SurveyDescription, SurveyDate, InspectorID and EraseProtection are read
			// without a column check, so the row must have them; every other column is checked in
			// dcc first.
			this.iSurveyKey=ObtaLio.PanConvert.ToInt32("0"+dr["SurveyKey"].ToString());
			if(dcc.Contains("DataSetKey"))
				this.iDataSetKey=ObtaLio.PanConvert.ToInt32("0"+dr["DataSetKey"].ToString());			
			if(dcc.Contains("CriteriaKey"))
				this.iCriteriaKey=ObtaLio.PanConvert.ToInt32("0"+dr["CriteriaKey"].ToString());			
			if(dcc.Contains("CommentListKey"))
				this.iCommentListKey=ObtaLio.PanConvert.ToInt32("0"+dr["CommentListKey"].ToString());			
			if(dcc.Contains("TransducerListKey"))
				this.iTransducerListKey=ObtaLio.PanConvert.ToInt32("0"+dr["TransducerListKey"].ToString());			
			if(dcc.Contains("SurveyMode"))
				this.strMode=dr["SurveyMode"].ToString();
			if(dcc.Contains("FTPVersion"))
				this.strFtpVersion=dr["FTPVersion"].ToString();
            if (dcc.Contains("OemType"))
                this.eOem = (OEM_LIST)ObtaLio.PanConvert.ToInt32(dr["OemType"]);

			if(dcc.Contains("SurveyID"))
				this.strName=dr["SurveyID"].ToString();
			else if(dcc.Contains("SurveyName"))
				this.strName=dr["SurveyName"].ToString();
        
			this.strDescription=dr["SurveyDescription"].ToString();
				//12/22/07 13:44:52
            try
            {
                string str = dr["SurveyDate"].ToString();
                // Joining AM or PM to the time keeps "12/22/07 1:44:52 PM" to two space-separated
                // parts, "12/22/07" and "1:44:52PM".
                str = str.Replace(" AM", "AM");
                str = str.Replace(" PM", "PM");
                string[] ar = str.Split(' ');
                // Two parts are kept as they are, three parts lose the middle one, and any other
                // count keeps only the first part.
                switch (ar.Length)
                {
                    case 2:
                        str = ar[0] + " " + ar[1];
                        break;
                    case 3:
                        str = ar[0] + " " + ar[2];
                        break;
                    default:
                        str = ar[0];
                        break;
                }
                // A lowercase a or p marks a short meridiem form: "12/22/07 1:44p" becomes
                // "12/22/07 1:44PM". If the result is longer than 18 characters, everything from
                // its last space on is dropped, leaving only the date.
                int iA = str.IndexOf("a");
                int iP = str.IndexOf("p");
                int iIdx = Math.Max(iA, iP);
                if (iIdx > -1)
                {
                    str = str.Replace("a", "AM");
                    str = str.Replace("p", "PM");
                    if (str.Length > 18)
                    {
                        int iOffset = str.LastIndexOf(" ");
                        if (iOffset > -1)
                        {
                            str = str.Substring(0, iOffset);
                        }
                    }
                }
                // The parsed value is rewritten in the current culture's short date and short time
                // forms, joined by a space, which Date and Time later split apart.
                DateTime dt = Convert.ToDateTime(str);
                this.strDtg = dt.ToShortDateString() + " " + dt.ToShortTimeString();
            }
            catch
            {
                // Any failure along the way, a parse error included, keeps the raw column text.
                this.strDtg = dr["SurveyDate"].ToString(); 
            }
			this.strInspectorID=dr["InspectorID"].ToString();
			if(dcc.Contains("LocationNote"))
				this.strLocationNote=dr["LocationNote"].ToString();
			else if(dcc.Contains("LocNt"))
				this.strLocationNote=dr["LocNt"].ToString();
			this.bEraseProtection=ObtaLio.PanConvert.ToBoolean(dr["EraseProtection"]);
			// FileType, when present, replaces the SurveyMode text with the enum name, with
			// underscores turned to hyphens.
			if(dcc.Contains("FileType"))
			{
				int iOffset=ObtaLio.PanConvert.ToInt32(dr["FileType"]);
				strMode=((MellaRa.SavedDataMode)iOffset).ToString().Replace("_","-");
			}
			this.bIsProbe=false;
		}
		public string Name
		{
			get{return strName;}
			set{strName=value;}
		}
		public string Description
		{
			get{return strDescription;}
			set{strDescription=value;}
		}
		public int SurveyKey
		{
			get{return this.iSurveyKey;}
			set{iSurveyKey=value;}
		}
		public string LocationNote
		{
			get{return strLocationNote;}
			set{strLocationNote=value;}
		}			
		public string Inspector
		{
			get{return strInspectorID;}
			set{strInspectorID=value;}
		}
		public string Mode
		{
			get{return strMode;}
			set{strMode=value;}
		}
		public int CommentListKey
		{
			get{return this.iCommentListKey;}
			set{iCommentListKey=value;}
		}
		public string Date
		{
			get
			{
				// Takes the text before the first space, splits it on '/' and pads each part to
				// two digits, so "1/5/2008 3:04 PM" gives "01/05/2008". Probe entries return "".
				string str="";
				if(bIsProbe==false)
				{
					int iOffset=strDtg.IndexOf(" ");
					if(iOffset>-1)
					{
						str=strDtg.Substring(0,iOffset).Trim();
					}
					string[] ar=str.Split('/');
					str="";
					foreach(string strDigit in ar)
					{
						str+=strDigit.PadLeft(2,'0');
						str+="/";
					}
					str=str.Substring(0,str.Length-1);
				}
				return str;

			}
			set{strDtg=value;}
		}
		public string Time
		{
			get
			{
				string str="";
				// Returns everything after the first space, trimmed, so "1/5/2008 3:04 PM" gives
				// "3:04 PM"; text without a space gives "".
				int iOffset=strDtg.IndexOf(" ");
				if(iOffset>-1)
				{
					str=strDtg.Substring(iOffset).Trim();
				}
				return str;
			}
		}
		public bool EraseProtection
		{
			get{return this.bEraseProtection;}
			set{bEraseProtection=value;}
		}
        

        public OEM_LIST OEMType
        {
            get { return eOem; }
            set { eOem = value; }
        }
		
	}//End of CGageViewSurveyInfo()
}//End of namespace
