using System;
using System.IO;
using System.Xml;

namespace ObtaLio
{
	/// <summary>
	/// A profile kept in an XML file: each child of the document element is a section. The default
	/// profile is the file FileUtility.GetCommonApplicationDataFile names. A missing or unreadable
	/// file has no sections.
	/// </summary>
	public class XmlProfile
	{
		private string m_strName;

		public XmlProfile() : this(FileUtility.GetCommonApplicationDataFile())
		{
		}

		public XmlProfile(string strFileName)
		{
			m_strName = strFileName;
		}

		public string Name
		{
			get { return m_strName; }
		}

		/// <summary>
		/// Returns the section's node, or null when the file or the section is missing.
		/// </summary>
		public XmlNode GetSectionNode(string strSection)
		{
			if(!File.Exists(m_strName))
				return null;
			XmlDocument doc = new XmlDocument();
			doc.Load(m_strName);
			return doc.DocumentElement == null ? null : doc.DocumentElement.SelectSingleNode(strSection);
		}
	}
}
