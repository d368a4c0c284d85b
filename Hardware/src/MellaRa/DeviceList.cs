using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace MellaRa 
{
	/// <summary>
	/// List of the supported device records.
	/// </summary>
	public class CDeviceList
	{
		#region Member Variables

		private ArrayList arRecords = new ArrayList();	// Contains the records of the accepted devices
		#endregion

		#region Constructor(s)

		public CDeviceList()
		{
			// This constructor creates an empty list
			arRecords = new System.Collections.ArrayList();
		}

	
		public CDeviceList(string strPath)
		{
			arRecords = new System.Collections.ArrayList();

			// A missing file leaves the list empty without any error. XmlDocument.Load throws on
			// malformed XML.
			if(System.IO.File.Exists(strPath) == true)
			{
				System.Xml.XmlDocument myDoc = new System.Xml.XmlDocument();
				myDoc.Load(strPath);
				// The path is relative to the document, so the root element must be devicelist.
				// Device elements anywhere else are not read.
				System.Xml.XmlNodeList myNodes = myDoc.SelectNodes("devicelist/device");
				foreach(System.Xml.XmlNode devNode in myNodes)
				{
					Add(devNode);
				}
			}
		}
		#endregion


		/// <summary>
		/// Adds a device that is described using an XML node
		/// </summary>
		/// <param name="devNode"></param>
		public void Add(System.Xml.XmlNode devNode)
		{
			arRecords.Add(new CDeviceListInfo(devNode));
		}


		/// <summary>
		/// Adds a device with the given information
		/// </summary>
		public void Add(string strName, string strType, string strDbExtension, string strSeed, string strAltSeed, string strNumber)
		{
			// This constructor has no alternate extension.
			arRecords.Add(new CDeviceListInfo(strName, strType, strDbExtension, strSeed, strAltSeed, strNumber));
		}


		/// <summary>
		/// Gets all known file extensions 
		/// </summary>
		public ArrayList GetExtensions()
		{
			return GetExtensionsByType("");
		}


		/// <summary>
		/// Gets all known file extensions matching the given FirmwareType
		/// </summary>
		public ArrayList GetExtensionsByType(string strType)
		{
			return GetExtensionsByType(strType, "");
		}


		/// <summary>
		/// Gets all known file extensions, with the given prefix (e.g. "*.")
		/// matching the given FirmwareType
		/// </summary>
		public ArrayList GetExtensionsByType(string strType, string strDot)
		{
			// An empty strType selects every record. Each chosen record gives its main extension
			// and also its alternate when that is not empty, each prefixed with strDot. With "*."
			// and "db" the entry is "*.db". Duplicates are kept, in list order.
			ArrayList arSelected = new ArrayList();

			foreach( object obj in arRecords )
			{
				CDeviceListInfo recInfo = (CDeviceListInfo)obj;


				if( strType == "" )
				{
					arSelected.Add(strDot+recInfo.m_strDbExtension);

					if(recInfo.m_strAltDbExtension != "")
					{
						arSelected.Add(strDot+recInfo.m_strAltDbExtension);
					}
				}
				else
				{
					if( recInfo.m_strType == strType )
					{
						arSelected.Add(strDot+recInfo.m_strDbExtension);

						if(recInfo.m_strAltDbExtension != "")
						{
							arSelected.Add(strDot+recInfo.m_strAltDbExtension);
						}
					}
				}
			}

			return arSelected;
		}


		/// <summary>
		/// Get all known device names
		/// </summary>
		public ArrayList GetNames()
		{
			return GetNamesByType("");
		}


		/// <summary>
		/// Get all device names that match the specified type
		/// </summary>
		public ArrayList GetNamesByType( string strType )
		{
			ArrayList arSelected = new ArrayList();

			foreach( object obj in arRecords )
			{
				CDeviceListInfo recInfo = (CDeviceListInfo)obj;

				if( strType == "" )
				{
					arSelected.Add(recInfo.m_strName);
				}
				else
				{
					if( recInfo.m_strType == strType )
					{
						arSelected.Add(recInfo.m_strName);
					}
				}
			}

			return arSelected;
		}


		/// <summary>
		/// Gets all Device Project records
		/// </summary>
		/// <returns>ArrayList containing CDeviceListInfo records</returns>
		public ArrayList GetRecords()
		{
			return GetRecordsByType("");
		}
		

		/// <summary>
		/// Gets all Device Project records matching the given Firmware Type
		/// </summary>
		/// <param name="strType">Firmware Type Designator</param>
		/// <returns>ArrayList containing CDeviceListInfo records</returns>
		public ArrayList GetRecordsByType(string strType)
		{
			ArrayList arSelected;

			if( strType == "" )
			{
				// This returns the live internal list, not a copy, so a caller's changes alter
				// this list. A type filter returns a new list instead.
				arSelected = arRecords;
			}
			else
			{
				arSelected = new ArrayList();

				foreach( object obj in arRecords )
				{
					CDeviceListInfo recInfo = (CDeviceListInfo)obj;

					if( recInfo.m_strType == strType )
					{
						arSelected.Add(recInfo);
					}
				}
			}
			return arSelected;
		}


		/// <summary>
		/// Get the record that corresponds to the given device name
		/// </summary>
		public CDeviceListInfo GetRecordFromName(string strName)
		{
			CDeviceListInfo devRec = null;

			foreach( object obj in arRecords )
			{
				CDeviceListInfo thisRec = (CDeviceListInfo)obj;
				// The match is case-sensitive. With duplicate names the first record wins, and
				// null means the name is not listed.
				if( thisRec.m_strName == strName )
				{
					devRec = thisRec;
					break;
				}
			}

			return devRec;
		}


		/// <summary>
		/// Get the record that corresponds to the given device
		/// </summary>
		/// <param name="eType">DeviceType</param>
		public CDeviceListInfo GetRecordFromDeviceType(DeviceType eType)
		{
			CDeviceListInfo devRec = null;
			string strDevice = eType.ToString();

			foreach( object obj in arRecords )
			{
				CDeviceListInfo thisRec = (CDeviceListInfo)obj;
				// The first record with this device type wins, and null means none is listed.
				if( thisRec.m_eDevice == eType )
				{
					devRec = thisRec;
					break;
				}
			}

			return devRec;
		}


		/// <summary>
		/// Get the device type given the device name
		/// </summary>
		/// <returns>DeviceType</returns>
		public DeviceType GetDeviceType( string strName )
		{
			DeviceType eType = DeviceType.device_unknown;
			CDeviceListInfo devRec = GetRecordFromName(strName);
			if(devRec != null)
			{
				// This parses m_strNumber again instead of using m_eDevice, so it throws if that
				// public field was changed to text DeviceType cannot parse.
				eType = (DeviceType)System.Enum.Parse(typeof(DeviceType), devRec.m_strNumber);
			}
			return eType;
		}


		/// <summary>
		/// Get the database file extension given the device name
		/// </summary>
		public string GetDatabaseExtension( string strName)
		{
			// An unlisted name and a listed device with an empty extension both give an empty
			// string.
			string strExtension = "";
			CDeviceListInfo devRec = GetRecordFromName(strName);
			if(devRec != null)
			{
				strExtension = devRec.m_strDbExtension;
			}
			return strExtension;
		}
		

		/// <summary>
		/// Gets the Database file extension given the Device Type
		/// </summary>
		/// <param name="eDevice">DeviceType</param>
		/// <returns>string containing the file extension</returns>
		public string GetDatabaseExtension(DeviceType eDevice)
		{
			string strExtension = "";
			CDeviceListInfo devRec = GetRecordFromDeviceType(eDevice);
			if(devRec != null)
			{
				strExtension = devRec.m_strDbExtension;
			}
			return strExtension;
		}

		/// <summary>
		/// Gets the Alternative Database file extension given the Device Type
		/// </summary>
		/// <param name="eDevice">DeviceType</param>
		/// <returns>string containing the file extension</returns>
		public string GetAltDatabaseExtension(DeviceType eDevice)
		{
			string strExtension = "";
			CDeviceListInfo devRec = GetRecordFromDeviceType(eDevice);
			if(devRec != null)
			{
				strExtension = devRec.m_strAltDbExtension;
			}
			return strExtension;
		}


		/// <summary>
		/// Check whether the given named device project is listed
		/// </summary>
		/// <param name="strName">Device name</param>
		/// <returns>Bool flag. True if given device is in the list. False is not</returns>
		public bool Contains( string strName )
		{
			CDeviceListInfo devRec = GetRecordFromName(strName);
			return (devRec != null);
		}
		

		/// <summary>
		/// Check whether the given device is listed
		/// </summary>
		/// <param name="eDevice">DeviceType</param>
		/// <returns>Bool flag. True if given device is in the list. False is not</returns>
		public bool Contains(DeviceType eDevice)
		{
			CDeviceListInfo devRec = GetRecordFromDeviceType(eDevice);
			return (devRec != null);
		}


		/// <summary>
		/// Get the database seed name given the device
		/// </summary>
		public string GetDatabaseSeedName( DeviceType eDevice )
		{
			string strSeed = "";
			CDeviceListInfo devRec = GetRecordFromDeviceType(eDevice);
			if(devRec != null)
			{
				strSeed = devRec.m_strSeed;
			}
			return strSeed;
		}


		/// <summary>
		/// Get a hashtable of fileextensions corresponding to the devices
		/// </summary>
		public System.Collections.Hashtable GetExtensionsHashtable()
		{
			System.Collections.Hashtable ht = new System.Collections.Hashtable();
			foreach(object obj in arRecords)
			{
				CDeviceListInfo devRec = (CDeviceListInfo)obj;
				// Skipping names already present keeps the first record for a duplicate name, as
				// GetRecordFromName does. Hashtable.Add would throw on the repeated key.
				if(ht.ContainsKey(devRec.m_strName) == false)
				{
					ht.Add(devRec.m_strName, devRec.m_strDbExtension);
				}
			}
			return ht;
		}
	}

	/// <summary>
	/// Record describing one supported device.
	/// </summary>
	public class CDeviceListInfo
	{
		public string m_strName;			// Device name
		public string m_strType;			// Firmware type
		public string m_strDbExtension;		// DB file extension without the "*."
		public string m_strAltDbExtension;	// Alt DB file extension without the "*."
		public string m_strSeed;			// database seed without file extension
		public string m_strAltSeed;			// alt database seed without file extension
		public string m_strNumber;			// Not really a number. It's more like a string version of the DeviceType
		public DeviceType m_eDevice;		// Value of m_strNumber converted to the proper enumeration 'DeviceType'

		#region Constructor(s)

		/// <summary>
		/// Creates a device record from the XML node
		/// </summary>
		public CDeviceListInfo(System.Xml.XmlNode devNode)
		{
			// All seven child elements must exist. A missing one makes SelectSingleNode return
			// null, and InnerText then throws NullReferenceException.
			m_strName = devNode.SelectSingleNode("name").InnerText;
			m_strType = devNode.SelectSingleNode("type").InnerText;
			m_strDbExtension = devNode.SelectSingleNode("dbextension").InnerText;
			m_strSeed = devNode.SelectSingleNode("seed").InnerText;
			m_strAltSeed = devNode.SelectSingleNode("altseed").InnerText;
			m_strNumber = devNode.SelectSingleNode("number").InnerText;
			m_strAltDbExtension = devNode.SelectSingleNode("altdbextension").InnerText;
			// number must be a DeviceType member name or a numeric value, matched
			// case-sensitively, or Enum.Parse throws ArgumentException. A numeric value is
			// accepted even when no member defines it.
			m_eDevice = (DeviceType)(System.Enum.Parse(typeof(DeviceType), m_strNumber));
		}
		#endregion

		#region Public Constructors 
		/// <summary>
		/// Create a device record from the given parameters
		/// </summary>
		public CDeviceListInfo(string strName, string strType, string strDbExtension, string strSeed, string strAltSeed, string strNumber)
		{
			m_strName = strName;
			m_strType = strType;
			m_strDbExtension = strDbExtension;
			m_strSeed = strSeed;
			m_strNumber = strNumber;
			m_strAltSeed = strAltSeed;
			m_strAltDbExtension = "";
			m_eDevice = (DeviceType)(System.Enum.Parse(typeof(DeviceType), m_strNumber));
		}
		#endregion
	}
}
