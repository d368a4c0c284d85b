/*
 * Holds the shared ArrayList that each derived record class fills in its own constructor, and adds
 * range-checked index access and virtual name operations whose base versions do nothing. Every
 * constructor only creates an empty list, and the argument lets derived constructors chain to a
 * matching base.
 */
using System;
using DataRecords;
using System.Collections;
using System.Data;
using Primeworks.DesktopSqlCe;
namespace DataRecords
{

	public class CGageViewRecordBase
	{
		protected ArrayList arRecords=new ArrayList();
		protected CGageViewRecordBase()
		{
			arRecords=new ArrayList();
		}
		protected CGageViewRecordBase(System.Data.OleDb.OleDbDataReader rd)
		{
			arRecords=new ArrayList();
		}
		protected CGageViewRecordBase(System.Data.SqlClient.SqlDataReader rd)
		{
			arRecords=new ArrayList();
		}
		protected CGageViewRecordBase(Primeworks.DesktopSqlCe.SqlCeDataReader rd)
		{
			arRecords=new ArrayList();
		}
		protected CGageViewRecordBase(System.Data.DataTable dt)
		{
			arRecords=new ArrayList();
		}
		protected CGageViewRecordBase(Hashtable ht)
		{
			arRecords=new ArrayList();
		}
		public ArrayList GetRecords()
		{
			// Returns the list itself rather than a copy, so changes made through it show in
			// Count, Contains and GetRecordAt.
			return this.arRecords;
		}
		protected object GetRecordObjectAt(int idx)
		{
			object obj=null;
			if(idx>=0&&idx<arRecords.Count)
			{
				obj=arRecords[idx];
			}
			return obj;
		}
		public virtual string[]GetRecordNames()
		{
			return null;
		}
		public int Count{get{return this.arRecords.Count;}}
		public virtual bool Contains(string strName)
		{
			return false;
		}
		public virtual void Add(string strName)
		{

		}
	}//End CGageViewRecordBase()
}//End of namespace
