/*
 * Holds one file's record (full path, length, last-change date and time as separate strings, a
 * note and an index) and orders records by full path. Both argument-taking constructors store the
 * given values as they are, then try to join date and time into a private DateTime, using the
 * current time when the date string is empty.
 */
using System;

namespace Hardware
{
    public class EP4FileInfo : IComparable
    {
        private string m_strFullName;
        private string m_strWriteTime;
        private string m_strWriteDate;
        private string m_strNote;
        /// <summary>
        /// Stays at the DateTime default when the parameterless constructor is used or when parsing
        /// fails, because the catch blocks leave it unchanged.
        /// </summary>
        private DateTime LastWriteTime;
        private int m_Index;
        private int m_iLength;
        /// <summary>
        /// 生成文件信息对象
        /// </summary>
        public EP4FileInfo()
        {
            // Empty strings rather than nulls, so CompareTo and the string properties work on an
            // object built this way.
            m_strFullName = "";
            m_strWriteTime = "";
            m_strWriteDate = "";
            m_strNote="";
            m_Index = 0;
            m_iLength=0;
        }
        /// <summary>
        /// 生成文件信息对象
        /// </summary>
        /// <param name="strFullName">文件全路径</param>
        /// <param name="iLength">文件长度</param>
        /// <param name="strWriteDate">最后更改的日期</param>
        /// <param name="strWriteTime">最后更改的时间</param>
        /// <param name="strNote">注释或说明</param>
        public EP4FileInfo(string strFullName,int iLength, string strWriteDate,string strWriteTime, string strNote)
        {
            this.FullName = strFullName;
            this.Length = iLength;
            this.WriteTime = strWriteTime;
            this.WriteDate = strWriteDate;
            this.Note = strNote;
            this.Index = 0;
            try
            {
                // Date and time are joined with no separator between them, so the time text must
                // supply any separator the parse needs; otherwise parsing fails and the error is
                // swallowed below.
                if (strWriteDate != "")
                    LastWriteTime = DateTime.Parse(strWriteDate + strWriteTime);
                else
                    LastWriteTime = DateTime.Now;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 生成文件信息对象
        /// </summary>
        /// <param name="strFullName">文件全路径</param>
        /// <param name="iLength">文件长度</param>
        /// <param name="strWriteDate">最后更改的日期</param>
        /// <param name="strWriteTime">最后更改的时间</param>
        /// <param name="strNote">注释或说明</param>
        public EP4FileInfo(string strFullName, int iLength, string strWriteDate, string strWriteTime, string strNote,int idx)
        {
            this.FullName = strFullName;
            this.Length = iLength;
            this.WriteTime = strWriteTime;
            this.WriteDate = strWriteDate;
            this.Note = strNote;
            // The only difference from the five-argument constructor, which always sets Index to
            // 0.
            this.Index = idx;
            try
            {
                if (strWriteDate != "")
                    LastWriteTime = DateTime.Parse(strWriteDate + strWriteTime);
                else
                    LastWriteTime = DateTime.Now;
            }
            catch (Exception ex)
            {
                // The exception text is built and discarded, so a bad date or time never reaches
                // the caller.
                ex.ToString();
            }
        }
        public int CompareTo(object obj)
        {
            // Throws on an argument that is not an EP4FileInfo, and dereferences it, so a null
            // argument also throws.
            EP4FileInfo b = (EP4FileInfo)obj;
            // Uses culture-sensitive string comparison, so sorting a collection of these orders
            // them by full path in that sense.
            return this.FullName.CompareTo(b.FullName);
        }
        /// <summary>
        /// 文件全路径
        /// </summary>
        public string FullName
        {
            get { return m_strFullName; }
            set { m_strFullName = value; }
        }
        /// <summary>
        /// 文件长度
        /// </summary>
        public int Length
        {
            get { return m_iLength; }
            set { m_iLength = value; }
        }
        public string WriteTime
        {
            get { return m_strWriteTime; }
            set { m_strWriteTime = value; }
        }
        public string WriteDate
        {
            get { return m_strWriteDate; }
            set { m_strWriteDate = value; }
        }
        public string Note
        {
            get { return m_strNote; }
            set { m_strNote = value; }
        }
        public int Index
        {
            get
            {                
                return m_Index;
            }
            set { m_Index = value; }
        }
    }

    /// <summary>
    /// Event data of EP4FileInfoEventHandler.
    /// </summary>
    public class EP4FileInfoEventArgs : EventArgs
    {
    }
}
