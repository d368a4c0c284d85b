using System;
using System.Text.RegularExpressions;			// Library for Regular Expression
using System.Collections;

namespace Hardware			
{
	/// <summary>
	/// GageLanguageInfo の概要の説明です。
	/// </summary>
	public class CGageLanguageInfo
	{
		string strName;
		string strGageSeries;
		string strCharFontId;
		string strTableVersion;
		string strWriteAccess;
		string strLocale;

		public CGageLanguageInfo(string name, string series, string fontid, string tblver, string flag)
		{
			this.strName = name.Trim();
			this.strGageSeries = series.Trim();
			this.strCharFontId = fontid.Trim();
			this.strTableVersion = tblver.Trim();
			this.strWriteAccess = flag.Trim();
		}

		public CGageLanguageInfo(string name, string series, string fontid, string tblver, string flag, string locale)
		{
			this.strName = name.Trim();
			this.strGageSeries = series.Trim();
			this.strCharFontId = fontid.Trim();
			this.strTableVersion = tblver.Trim();
			this.strWriteAccess = flag.Trim();
			this.strLocale = locale.Trim();
		}
		public string Name
		{
			get
			{
				return this.strName;
			}
		}
		public string GageSeries
		{
			get
			{
				return this.strGageSeries;
			}
		}
		public string CharacterFontId
		{
			get
			{
				return this.strCharFontId;
			}
		}
		public string TableVersion
		{
			get
			{
				return this.strTableVersion;
			}
		}
		public string WriteAccess
		{
			get
			{
				return this.strWriteAccess;
			}
		}
		public string LocaleName
		{
			get
			{
				return this.strLocale;
			}
		}
	}

	// CThkLangInfoCollection の概要の説明です。
	public class CThkLangInfoCollection:IEnumerable
	{
		//内部データ
		protected ArrayList LangInfo;
		protected bool dirty = false; //変更フラグ

		//コンストラクタ
		public CThkLangInfoCollection()
		{
			//コンストラクタでコレクションを構築
			LangInfo = new ArrayList();
			dirty = false;
		}

		/// <summary>
		/// Parses a "SOBLANGUAGE_DIR ... EOB" block into fixed-width LFD records; if either marker
		/// is missing, the collection is empty.
		/// </summary>
		public CThkLangInfoCollection(string strData)
		{
			string str="";
			int _s = strData.IndexOf("SOBLANGUAGE_DIR");	// From where
			int _e = (_s > -1) ? strData.IndexOf("EOB", _s) : -1;	// To Here

			LangInfo = new ArrayList();
			if ( (_s>-1) && (_e>-1) )
			{
				// Takes 42 characters past the start of "EOB", or up to the end of the input if it
				// ends sooner.
				_e = Math.Min(_e + 42, strData.Length);
				int _l = _e-_s;				// Length
				str = strData.Substring( _s, _l );
			
				// 改行コードで切る
				Regex regex = new Regex("\r\n");
				// Split 実行
				string[] results = regex.Split(str);
				int _NumOfLang = 0;
				// Line 0 is the header that starts with SOBLANGUAGE_DIR, so records start at line
				// 1.
				for(int i=1; i<results.Length; i++)	// Start from 1 because 
					// that's data information
				{
					int _lfd = results[i].IndexOf("LFD");
					if(_lfd >= 0)
					{
						_NumOfLang++;
						// Record layout after "LFD" is name 16 chars, series 6, font 2, table 2,
						// flag 1; a line shorter than 30 chars past LFD throws.
						string _name =  results[i].Substring(_lfd+3, 16);
						string _gage =  results[i].Substring(_lfd+19, 6);
						string _font =  results[i].Substring(_lfd+25, 2);
						string _table =  results[i].Substring(_lfd+27, 2);
						string _flag =  results[i].Substring(_lfd+29, 1);
						CGageLanguageInfo _info = new CGageLanguageInfo(_name, _gage, _font, _table, _flag);
						LangInfo.Add(_info);
					}
				}
			}
		}
		public string Data
		{
			get
			{
				return data;
			}

			set
			{
				data = value;
			}
		}
		protected string data;
		#region Implementation

		/*
			class CThkLangEnumerator
				Used for encapsulating the iteration of the collection.
		 */
		public class CThkLangEnumerator : System.Collections.IEnumerator
		{
			// Encapsulated
			protected int iPosition = -1;
			protected CThkLangInfoCollection cLangCollection;

			public CThkLangEnumerator(CThkLangInfoCollection langcoll)
			{
				cLangCollection = langcoll;
				iPosition = -1; // indicates beginning
			}

			public object Current
			{
				get
				{
					// Current and MoveNext throw once the collection has been modified after the
					// enumerator was created; Reset clears the dirty flag.
					if (iPosition < 0 || iPosition >= cLangCollection.LangInfo.Count || cLangCollection.dirty)
						throw new System.InvalidOperationException(); // 無効な操作
					return cLangCollection.LangInfo[iPosition];
				}
			}

			public void Reset()
			{
				cLangCollection.dirty = false; // reset dirty flag
				iPosition = -1;
			}

			public bool MoveNext()
			{
				// モディファイドコレクションに対しては動作禁止
				if (cLangCollection.dirty)
					throw new System.InvalidOperationException(); // 無効な操作

				iPosition++;
				return (iPosition < cLangCollection.LangInfo.Count);
			}
		}  //class CThkLangEnumerator

		/// <summary>
		/// Returns the enumerator
		/// </summary>
		/// <returns>The enumerator</returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			// New CThkLangEnumerator
			dirty = false; //逐次にするときはfalse
			return new CThkLangEnumerator(this);
		}

		#endregion // Implementation

		#region CollectionBase要素

		/// <summary>
		/// Adds an object to the collection
		/// </summary>
		/// <param name="value">The object to add</param>
		/// <returns>The index at which the item was added.</returns>
		public int Add(object value)
		{
			dirty = true; //変更フラグ
			return LangInfo.Add(value);
		}

		/// <summary>
		/// Clears the collection
		/// </summary>
		public void Clear()
		{
			dirty = true;
			data = "";
			LangInfo.Clear();
		}

		/// <summary>
		/// Returns the number of elements in the collection
		/// </summary>
		public int Count
		{
			get
			{
				return LangInfo.Count;
			}
		}

		#endregion // CollectionBase要素
	}
}
