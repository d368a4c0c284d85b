/*
 * Turns a gauge's version text into numeric major, minor, build and revision fields plus an
 * alphabetic beta suffix, choosing the parse format from the device type. It also checks the
 * result against a required minimum. The constructor fills the fields once and the properties only
 * read them. IsVersionAllowed folds the four numbers into one integer and uses the beta suffix
 * only to break a tie. Device types not listed in the switch leave every field at its default.
 */
using System;
using System.Text.RegularExpressions;			// Library for Regular Expression
namespace Hardware
{
    public class CGageVersionInfo
	{
		string m_strVersion = "";
		string m_strMonitor = "";

        int m_nMajor = 0;	// メジャーバージョン
        int m_nMinor = 0;	// マイナーバージョン
        int m_nBuild = 0;	// ビルドナンバー
        int m_nRevision = 0;	// リビジョン

		string m_strBetaRevision = "";
		MellaRa.DeviceType m_eDeviceType = MellaRa.DeviceType.device_unknown;

		public CGageVersionInfo()
		{
		}

		/// <summary>
		/// A non-numeric field makes Convert.ToInt32 throw FormatException out of the constructor,
		/// and a missing field throws IndexOutOfRangeException.
		/// </summary>
		public CGageVersionInfo(MellaRa.DeviceType eDevice, string strVersion)
		{
			string str = "";
			string[] strs = null;
			int beta_pos = -1;
			m_eDeviceType = eDevice;
			switch(m_eDeviceType)
            {
				case MellaRa.DeviceType.device_epochxt:
				case MellaRa.DeviceType.device_epochAFD_PA:
				case MellaRa.DeviceType.device_epoch1000:
                case MellaRa.DeviceType.device_epoch1000i:
					// Version keeps the raw text even when it cannot be parsed. Without a '|', or
					// with other than four dot fields, the numbers stay 0.
					m_strVersion = strVersion;
                    if (strVersion != "")
                    {
                        int _pos = strVersion.IndexOf("|");
                        if (_pos > -1)
                        {
                            str = strVersion.Substring(0, _pos);
                            strs = str.Split(new char[] { '.' });
                            if (strs.Length == 4)
                            {
                                m_nMajor = System.Convert.ToInt32(strs[0]);
                                m_nMinor = System.Convert.ToInt32(strs[1]);
                                m_nBuild = System.Convert.ToInt32(strs[2]);
                                beta_pos = this.GetBetaVersionLocation(strs[3]);
                                string _strRevision = strs[3];
                                if (beta_pos > -1)
                                {
                                    m_strBetaRevision = strs[3].Substring(beta_pos).Trim();
                                    _strRevision = strs[3].Substring(0, beta_pos);
                                }
                                m_nRevision = System.Convert.ToInt32(_strRevision);
                            }
                        }
                    }
					break;
                case MellaRa.DeviceType.device_mg2:
                case MellaRa.DeviceType.device_38dlp:
                case MellaRa.DeviceType.device_45mg:
                case MellaRa.DeviceType.device_27mg:
                case MellaRa.DeviceType.device_35:
                case MellaRa.DeviceType.device_35dl:
                case MellaRa.DeviceType.device_35dlhp:
                    {
                        // Only text containing "GI0" is parsed. The version and monitor fields are
                        // fixed columns of the third CRLF-separated line: characters 15–20 and
                        // 21–26.
                        if(strVersion.IndexOf("GI0") > -1)
                        {
                            // 改行コードで切る
                            Regex regex = new Regex("\r\n");
                            // Split 実行
                            string[] results = regex.Split(strVersion);
                            m_strVersion = results[2].Substring(15, 6);
                            m_strMonitor = results[2].Substring(21, 6);

                            // X.XX形式に変換
                            strs = m_strVersion.Split(new char[] { '.' });
                            // Example: "1.23A " gives Major 1, Minor 23 and Beta "A", while Build
                            // and Revision stay 0; text with no '.' throws on strs[1].
                            m_nMajor = System.Convert.ToInt32(strs[0]);

                            // ベータバージョンの判定
                            beta_pos = this.GetBetaVersionLocation(strs[1]);
                            string _strRevision = strs[1];
                            if(beta_pos>-1)
                            {
                                m_strBetaRevision = strs[1].Substring(beta_pos).Trim();
                                _strRevision = strs[1].Substring(0, beta_pos);
                            }
                            m_nMinor = System.Convert.ToInt32(_strRevision);
                        }
                    }
                    break;
            }
        }
		/// <summary>
		/// Returns the index of the first ASCII letter, or -1 if there is none, e.g. "12b" gives 2;
		/// non-ASCII letters are not counted.
		/// </summary>
		private int GetBetaVersionLocation(string str)
		{
			int beta_pos=-1;
			char[] chars = str.ToCharArray();
			for(int i=0;i<chars.Length;i++)
			{
				//Alphabet
				if( (chars[i] >= 'A') && (chars[i] <= 'Z') )
				{
					beta_pos = i;
					break;
				}
				else if((chars[i] >= 'a') && (chars[i] <= 'z') )
				{
					beta_pos = i;
					break;
				}
			}
			return beta_pos;
		}
		public string Version
		{
			get
			{
				return m_strVersion;
			}
		}
		public string MonitorVersion
		{
			get
			{
				return m_strMonitor;
			}
		}
		// メジャーバージョンの取得
        public int Major
		{
			// 読み出し
			get
			{
				return m_nMajor;
			}
		}

		// マイナーバージョンの取得
		public int Minor
		{
			// 読み出し
			get
			{
				return m_nMinor;
			}
		}

		// ビルドナンバーの取得
		public int Build
		{
			// 読み出し
			get
			{
				return m_nBuild;
			}
		}

		// リビジョンの取得
		public int Revision
		{
			// 読み出し
			get
			{
				return m_nRevision;
			}
		}

        // ベータバージョンの取得
		public string Beta
		{
			// 読み出し
			get
			{
				return m_strBetaRevision;
			}
		}
		/// <summary>
		/// Each character adds its offset from 'A' to eleven times the running total, and 1 is
		/// added at the end. Examples: null or "" gives 1, "A" gives 1, "B" gives 2, and "BC" gives
		/// (1·11+2)+1 = 14. Lowercase letters count from 'A' too, so 'a' adds 32.
		/// </summary>
		private int GetBetaInteger(string strBeta)
		{
			int num=0;
			if (strBeta!=null)
			{
				char[] chars = strBeta.ToCharArray();
				for(int i=0;i<chars.Length;i++)
				{
					int _value = chars[i] - 'A';
					num = num + ((num*10) + _value);
				}
			}
			// Increment
			num=num+1;
			return num;
		}

		public int BetaInteger
		{
			get
			{
				return GetBetaInteger(m_strBetaRevision);
			}
		}

		public bool IsVersionAllowed(int nMajor, int nMinor, int nBuild, int nRevision, string strBeta)
		{
			bool bRet = false;

            // Two decimal digits a field, so a minor number such as 23 stays below the major.
            int _v1 = m_nMajor * 1000000 + m_nMinor * 10000 + m_nBuild * 100 + m_nRevision;
            int _v2 = nMajor * 1000000 + nMinor * 10000 + nBuild * 100 + nRevision;

            if (_v1 > _v2)
            {
                bRet = true;
            }
            else if (_v1 == _v2) 
            {
                // On a numeric tie, a gauge without a beta suffix always passes. Otherwise the
                // beta numbers are compared: gauge "B" (2) against required "A" (1) passes, and a
                // required "" (1) is met by any gauge suffix.
                if (m_strBetaRevision == "")
                {
                    bRet = true;
                }
                else
                {
                    int _v3 = GetBetaInteger(strBeta);
                    int _v4 = GetBetaInteger(m_strBetaRevision);
                    bRet = (_v4 >= _v3);
                }
            }
            else
                bRet = false;
            return bRet;
		}
	}
}
