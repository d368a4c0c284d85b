/*
 * Reads the configured devices from the "Devices" section of an XML profile, opens each one as a
 * Device and tracks which ones initialized, so callers can look devices up by name. DeviceManager
 * rebuilds its list on every initialization: CloseDevices, then CreateDeviceList, then
 * InitDevices, which runs on a new thread unless an entry uses ASYNC communication. Progress goes
 * out through OnDeviceInitHandler and completion through OnDeviceInitDone; without a completion
 * subscriber the devices are closed again. EP4File writes collected file data to .4CL files on the
 * PC, and EP4FileInfoCollection is an enumerable list that refuses enumeration after it changes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Timers;
using System.Threading;
using System.Xml;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.IO;
using System.Text.RegularExpressions;
using XMLProfile = ObtaLio.XmlProfile;
using Thread = System.Threading.Thread ;

namespace Hardware
{
 public class DeviceManager
 {
  public delegate void DeviceEventHandler(object source,string strStatus);
  public delegate void DeviceInitHandler(object source) ;
  public delegate void DownloadProgressDelegate(string strText,int iValue, int iMax) ;

  public event DeviceEventHandler			OnDeviceInitHandler ;
  public event DeviceInitHandler			OnDeviceInitDone ;

  /// <summary>
  /// Shared instance; CreateDeviceManager only assigns it while it is still null, and the public
  /// constructor still lets other instances exist.
  /// </summary>
  public static DeviceManager s_DeviceManager = null ;
  public static void CreateDeviceManager()
  {
   if(s_DeviceManager == null)
    s_DeviceManager = new DeviceManager();
  }
  /// <summary>
  /// DevicesInfo entries in profile order; FindDevice and FirstDevice read them, and CloseDevices
  /// empties the list.
  /// </summary>
  public ArrayList m_arDevices = new ArrayList() ;
  /// <summary>
  /// Passed to each Device, and negated to the registry port lookups; the InitializeDevices
  /// overloads reset it to false, so profile-built lists look ports up with true.
  /// </summary>
  private bool m_bGageService = false ;
  private bool m_bTools = false ;
  /// <summary>
  /// Set when any resolved Communication string contains "ASYNC"; it forces InitDevices to run on
  /// the calling thread.
  /// </summary>
  private bool m_bAsync = false ;
  public DeviceManager()
  {
  }
  /// <summary>
  /// Each child of "Devices" must have Name and Communication children; a missing one throws, the
  /// catch ends the build, and entries already added stay. The four Epoch types take their port
  /// from the registry and a 19200 baud; other types keep the profile string and a null strBaud.
  /// </summary>
  private bool CreateDeviceList()
  {
   m_bAsync = false ;
   bool bSuccess = false ;
   m_arDevices.Clear() ;
   
   XMLProfile pr = new  XMLProfile() ;

   try
   {
    System.Xml.XmlNode node = pr.GetSectionNode("Devices") ;

    if(node != null)
    {
     foreach(System.Xml.XmlNode n in node.ChildNodes)
     {
      DevicesInfo dev = new DevicesInfo() ;
      dev.strName = n.SelectSingleNode("Name").InnerText.ToString() ;
      dev.strComm = n.SelectSingleNode("Communication").InnerText.ToString() ;
      dev.eDeviceType = MellaRa.DeviceProperty.GetDeviceType(dev.strName) ;
      if(dev.eDeviceType == MellaRa.DeviceType.device_epochltcolor)
      {
       dev.strComm = ObtaLio.CRegistry.GetEpochLTCCommPort(!m_bGageService) ;
       dev.strBaud = "19200" ;
      }
      else if(dev.eDeviceType == MellaRa.DeviceType.device_epoch600)
      {
       dev.strComm = ObtaLio.CRegistry.GetEpoch600CommPort(!m_bGageService) ;
       dev.strBaud = "19200" ;
      }
      else if(dev.eDeviceType == MellaRa.DeviceType.device_epoch650)
      {
       dev.strComm = ObtaLio.CRegistry.GetEpoch650CommPort(!m_bGageService) ;
       dev.strBaud = "19200" ;
      }
      else if(dev.eDeviceType == MellaRa.DeviceType.device_epoch6lt)
      {
       dev.strComm = ObtaLio.CRegistry.GetEpoch6LTCommPort(!m_bGageService) ;
       dev.strBaud = "19200" ;
      }

      m_arDevices.Add(dev) ;
      // Tested after the registry override, so a registry port can also set m_bAsync.
      if(dev.strComm.IndexOf("ASYNC") > -1)
       m_bAsync = true ;
     }
    }
   }
   catch
   {

   }
  
   return bSuccess ;
  }

  /// <summary>
  /// Parses the profile like CreateDeviceList but into a new list, leaving m_arDevices, m_bAsync
  /// and the devices untouched; a missing section gives an empty list.
  /// </summary>
  public ArrayList GetConfiguredDeviceList()
  {
   ArrayList arDevices = new ArrayList() ;
   
   XMLProfile pr = new  XMLProfile() ;

   try
   {
    System.Xml.XmlNode node = pr.GetSectionNode("Devices") ;

    if(node != null)
    {
     foreach(System.Xml.XmlNode n in node.ChildNodes)
     {
      DevicesInfo dev = new DevicesInfo() ;
      dev.strName = n.SelectSingleNode("Name").InnerText.ToString() ;
      dev.eDeviceType = MellaRa.DeviceProperty.GetDeviceType(dev.strName) ;
      dev.strComm = n.SelectSingleNode("Communication").InnerText.ToString() ;
      if(dev.eDeviceType == MellaRa.DeviceType.device_epochltcolor)
      {
       dev.strComm = ObtaLio.CRegistry.GetEpochLTCCommPort(!m_bGageService) ;
       dev.strBaud = "19200" ;
      }
      else if(dev.eDeviceType == MellaRa.DeviceType.device_epoch600)
      {
       dev.strComm = ObtaLio.CRegistry.GetEpoch600CommPort(!m_bGageService) ;
       dev.strBaud = "19200" ;
      }
      else if(dev.eDeviceType == MellaRa.DeviceType.device_epoch650)
      {
       dev.strComm = ObtaLio.CRegistry.GetEpoch650CommPort(!m_bGageService) ;
       dev.strBaud = "19200" ;
      }
      else if(dev.eDeviceType == MellaRa.DeviceType.device_epoch6lt)
      {
       dev.strComm = ObtaLio.CRegistry.GetEpoch6LTCommPort(!m_bGageService) ;
       dev.strBaud = "19200" ;
      }

      arDevices.Add(dev) ;
     }
    }

   }
   catch
   {

   }

   return arDevices ;
  }
  /// <summary>
  /// Only initialized entries count and the first match wins; null when nothing matches or the list
  /// was cleared by CloseDevices.
  /// </summary>
  public Device FindDevice(string strDevName)
  {
   Device dev = null ;
   for(int i = 0 ; i < m_arDevices.Count ; i++)
   {
    DevicesInfo devInfo = (DevicesInfo) m_arDevices[i] ;
    // An epochxt entry matches any requested name that contains its own name: an entry named "AB"
    // answers a request for "AB-1".
    if(devInfo.eDeviceType == MellaRa.DeviceType.device_epochxt)
    {
     if(devInfo.bInitialized)
     {
      if(strDevName.IndexOf(devInfo.strName) > -1)
      {
       dev = devInfo.DevPtr ;
       break ;
      }
     }

    }
    else
    {
     if(devInfo.bInitialized && devInfo.strName == strDevName)
     {
      dev = devInfo.DevPtr ;
      break ;
     }
    }
   }
   return dev ;
  }
  /// <summary>
  /// Looks only at index 0, so if the first entry failed this returns null even when later entries
  /// initialized.
  /// </summary>
  public Device FirstDevice()
  {

   if(m_arDevices.Count > 0)
   {
    DevicesInfo devInfo = (DevicesInfo) m_arDevices[0] ;
    if(devInfo.bInitialized)
    {
     return devInfo.DevPtr ;
    }
   }
   
   return null ;
  }
  public bool InitializeDevices()
  {
   return InitializeDevices(false) ;
  }
  public bool InitializeDevices(bool btools)
  {
   m_bGageService = false ;
   m_bTools = btools ;
   // m_bAsync here still comes from the previous list; StartInitializeDevices checks it again
   // after rebuilding.
   StartInitializeDevices(!m_bAsync) ;
   return true ;
  }
  public bool InitializeDevices(bool btools, ArrayList arDevs)
  {
   m_bGageService = false ;
   m_bTools = btools ;
   StartInitializeDevices(!m_bAsync) ;
   return true ;
  }

  public bool InitializeDevices(bool btools, bool bThread)
  {
   m_bGageService = false ;
   m_bTools = btools ;
   // bThread only asks for a background thread; an ASYNC entry still forces synchronous
   // initialization.
   StartInitializeDevices(bThread) ;
   return true ;
  }
  private bool StartInitializeDevices(bool bThread)
  {
   // Closing first lets the previous Device objects get CloseDevice before the list is rebuilt,
   // and the rebuild sets m_bAsync for the next step.
   CloseDevices() ;
   CreateDeviceList() ;

   // For example, bThread true with one ASYNC entry becomes false. On the threaded path this
   // method returns before any device is ready; completion is signalled by OnDeviceInitDone.
   bThread &= !m_bAsync ;

   if(bThread)
   {
    Thread th = new Thread(new ThreadStart(InitDevices)) ;
    th.Start() ;
   }
   else
   {
    InitDevices() ;
   }
   return true;
  }

  public bool InitializeDevice(string strName, string strComm)
  {
   return InitializeDevice(strName,strComm,m_bGageService) ;
  }
  /// <summary>
  /// Replaces the whole list with one entry named strName; bGageServiceFlag is kept for the Device
  /// constructor.
  /// </summary>
  public bool InitializeDevice(string strName, string strComm, bool bGageServiceFlag)
  {
   bool bSuccess = false;
   try
   {
    m_bGageService = bGageServiceFlag ;
    // Exact comparison with "ASYNC", unlike the substring test in CreateDeviceList.
    if(strComm != "ASYNC")
    {
     CloseDevices() ;
     m_arDevices.Clear() ;

     DevicesInfo devInfo = new DevicesInfo() ;

     devInfo.strName = strName ;
     devInfo.eDeviceType = MellaRa.DeviceProperty.GetDeviceType(devInfo.strName) ;
     devInfo.strComm = strComm ;
     if(devInfo.eDeviceType == MellaRa.DeviceType.device_epochltcolor)
     {
      // The registry lookups in this method always pass true, whatever bGageServiceFlag is.
      devInfo.strComm = ObtaLio.CRegistry.GetEpochLTCCommPort(true) ;
      devInfo.strBaud = "19200" ;
     }
     else if(devInfo.eDeviceType == MellaRa.DeviceType.device_epoch600)
     {
      devInfo.strComm = ObtaLio.CRegistry.GetEpoch600CommPort(true) ;
      devInfo.strBaud = "19200" ;
     }
     else if(devInfo.eDeviceType == MellaRa.DeviceType.device_epoch650)
     {
      devInfo.strComm = ObtaLio.CRegistry.GetEpoch650CommPort(true) ;
      devInfo.strBaud = "19200" ;
     }
     else if(devInfo.eDeviceType == MellaRa.DeviceType.device_epoch6lt)
     {
      devInfo.strComm = ObtaLio.CRegistry.GetEpoch6LTCommPort(true) ;
      devInfo.strBaud = "19200" ;
     }
     m_arDevices.Add(devInfo) ;

     // Returns true before the device finishes initializing; results arrive through the events.
     Thread th = new Thread(new ThreadStart(InitDevices)) ;
     th.Start() ;
    }
    else
    {
     CloseDevices() ;
     m_arDevices.Clear() ;

     DevicesInfo devInfo = new DevicesInfo() ;

     devInfo.strName = strName ;
     devInfo.strComm = strComm ;
     devInfo.eDeviceType = MellaRa.DeviceProperty.GetDeviceType(devInfo.strName) ;
     m_arDevices.Add(devInfo) ;

     // The ASYNC entry skips the registry lookup, keeps a null strBaud and is initialized on the
     // caller's thread.
     InitDevices() ;
    }
    bSuccess = true ;
   }
   catch (Exception e)
   {
    string strMessage = "Error: "   ;
    strMessage += e.Message ;
    strMessage += " Line: "  ;
    strMessage += e.Source ;
    throw e ;
   }


   return bSuccess ;
  }
  /// <summary>
  /// Walks m_arDevices by index, building a Device per entry and calling InitDevice on it; on the
  /// threaded paths the event handlers run on that worker thread.
  /// </summary>
  protected void InitDevices()
  {
   String strStatus = "Initializing\r\n" ;
   try
   {
    bool bok = false ;
    for(int i = 0 ; i < m_arDevices.Count ; i++)
    {
     DevicesInfo devInfo = (DevicesInfo)m_arDevices[i] ;
     // The prefix is five characters and the line is padded to 25, so short name/port pairs line
     // up before the "Done" or "Failed" that follows.
     strStatus = "\r\n   " + devInfo.strName + " -> " + devInfo.strComm;
     strStatus = strStatus.PadRight(25) ;
     bok = true;
     if(OnDeviceInitHandler != null)
     {
      OnDeviceInitHandler(this,strStatus) ;
     }


     Device devPtr = new Device(devInfo.eDeviceType, devInfo.strComm, m_bGageService, m_bTools) ;

     Device.DeviceErrorFlag err =devPtr.LastError ;
     if(err != Device.DeviceErrorFlag.NO_ERROR)
     {
      // A device_35 that fails is retried as device_mg2; the retry uses the constructor without
      // the tools flag, its LastError is not checked, and InitDevice decides the outcome.
      if(devInfo.eDeviceType == MellaRa.DeviceType.device_35)
      {
       //try to connect device using new part number--MG2
       devInfo.eDeviceType = MellaRa.DeviceType.device_mg2 ;
       devPtr = new Device(devInfo.eDeviceType, devInfo.strComm, m_bGageService) ;
       bok = true ;
      }
      else
      {
       bok = false ;
       if(OnDeviceInitHandler != null)
       {
        strStatus = "       Failed\r\n" ;
        strStatus += err.ToString() ;
        OnDeviceInitHandler(this,strStatus) ;
       }
      }
     }

     if(bok)
     {
      bool bRetVal = devPtr.InitDevice(m_bTools) ;
      devInfo.DevPtr = devPtr ;
      devInfo.bInitialized = bRetVal ;

      // Keeps the entry at index i so the loop counter still points past it.
      m_arDevices.RemoveAt(i) ;
      m_arDevices.Insert(i,devInfo) ;
      if(bRetVal)
      {
       if(OnDeviceInitHandler != null)
       {
        strStatus = "       Done\r\n"  ;
        OnDeviceInitHandler(this,strStatus) ;
       }
      }
      else
      {
       if(OnDeviceInitHandler != null)
       {
        strStatus = "       Failed\r\n" ;
        OnDeviceInitHandler(this,strStatus) ;
       }
       else
       {
        // With no progress subscriber, one failed InitDevice closes and clears every device, and
        // the loop condition then ends the loop.
        CloseDevices() ;
       }
      }
     }
     else
     {
      devInfo.DevPtr = devPtr;
      devInfo.bInitialized = false ;
     }
    }

    // Without an OnDeviceInitDone subscriber every device is closed here, so callers must
    // subscribe before starting initialization to keep devices open.
    if(OnDeviceInitDone != null)
    {
     OnDeviceInitDone(this) ;
    }
    else
    {
     CloseDevices() ;
    }

   }
   catch(Exception ex)
   {
    // An exception stops the loop; it is reported as "Failed" with Message and Source, and
    // OnDeviceInitDone still fires, but devices are not closed.
    string strMessage = "Error: "   ;
    strMessage += ex.Message ;
    strMessage += " Line: "  ;
    strMessage += ex.Source ;

    if(OnDeviceInitHandler != null)
    {
     strStatus = "       Failed\r\n" + strMessage ;
     OnDeviceInitHandler(this,strStatus) ;
    }
    if(OnDeviceInitDone != null)
    {
     OnDeviceInitDone(this) ;
    }

   }
  }
  /// <summary>
  /// Closes every entry holding a Device, failed ones included, and then empties the list.
  /// </summary>
  public bool CloseDevices()
  {
   for(int i = 0 ; i < m_arDevices.Count ; i++)
   {
    DevicesInfo devInfo = (DevicesInfo)m_arDevices[i] ;
    if(devInfo.DevPtr != null)
    {
     devInfo.DevPtr.CloseDevice() ;
    }
   }
   m_arDevices.Clear() ;

   return true;
  }
 }
 
 
 /// <summary>
 /// One profile entry together with its Device and whether InitDevice succeeded; strBaud is set
 /// only for the four Epoch types.
 /// </summary>
 public class DevicesInfo
 {
  public string strComm ;
  public string strName ;
  public string strBaud ;
  public MellaRa.DeviceType eDeviceType ;
  public Device DevPtr ;
  public bool bInitialized ;

  public DevicesInfo()
  {

  }
 }
 public class EP4File
 {
  /// <summary>
  /// Created anew on each write, shown only when the target file already exists.
  /// </summary>
  SaveFileDialog saveFileDialog ;
  public string strDevLanguage ; //if device supports english unicode, this string is empty, otherwise, it is either Japanese or Cyrillic

  public EP4File()
  {
  }
  /// <summary>
  /// Compares each byte with the numeric value of the next char of str and returns i - str.Length
  /// when a full match ends, or -1. A six-character match ending at byte 10 gives 10 - 6 = 4.
  /// </summary>
  protected int GetArrayIndexOf (byte[] btArray, string str)
  {
    int index = 0;
    int i = -1;
    int iLength = str.Length;
    int iOffSet = -1;
    foreach (byte b in btArray)
    {
      i++;
      if (b == str[index])
        index++;
      else
        index = 0;
      if (index == iLength)
      {
        iOffSet = i - iLength;
        break;
      }
    }
    return iOffSet;
  }

 /// <summary>
 /// Writes text data to a .4CL file in strPath and returns the full path written; it returns null
 /// when the name is empty or the dialog is cancelled.
 /// </summary>
 public string WritetoPC(string strFileName, string strFileNum, string strPath, string strFileData)
 {
   string strFile;
   string strTestFilename;

   // Greedy match through the last backslash, so "DIR\SUB\NAME.EXT" gives "NAME.EXT".
   string strFName = Regex.Replace(strFileName , @".*\\" , "") ;
   string strPath2 = Regex.Replace(strFileName , strFName , "") ;

   saveFileDialog=new SaveFileDialog();

   try
   {
     // "." never matches a newline, so each line ending in "OK" followed by CR LF is removed in
     // full.
     strFileData = Regex.Replace(strFileData, @".*OK\r\n", "");

     if (strFName.Length > 0)
     {
       strTestFilename = Path.Combine(strPath, strFName);

       string [] strSplit =	strFName.Split('.');
       if (strSplit.Length > 1)
       {
         // Splits the file's own name at its first dot before ".4CL" is added.
         if (strFileNum.Length > 0)
           strTestFilename = Path.Combine(strPath, strSplit[0] + strFileNum + ".4CL") ;
         else
           strTestFilename = Path.Combine(strPath, strSplit[0] + ".4CL") ;
       }
       FileInfo FileToCheck = new FileInfo(strTestFilename);

       if(FileToCheck.Exists)
       {
         saveFileDialog.FileName = strTestFilename;
         saveFileDialog.InitialDirectory = strPath ;
         saveFileDialog.Title =  "File already Exists, Please rename it.";
         saveFileDialog.AddExtension = true ;
         saveFileDialog.Filter = "EPOCH 4 Seies Collected Files (*.4CL)| *.4CL" ;
         // If the dialog is cancelled, nothing is written and null is returned.
         if (saveFileDialog.ShowDialog() != DialogResult.OK)
           return null;
         string fname = saveFileDialog.FileName;
         // An empty name from the dialog keeps the default path.
         if(fname != "")
         {
           strTestFilename = fname;
         }
       }
       strFile = Path.GetFileName(strTestFilename) ;
       // check and replace on PC file name if it is on eight symbols
       if (strFileNum.Length == 0)
       {
           string strF = strFile;
           // Names over 12 characters become the first 8 characters of the stem plus ".4CL":
           // "MEASUREMENT1.4CL" becomes "MEASUREM.4CL".
           if (strF.Length > 12)
           {
             strF = System.IO.Path.GetFileNameWithoutExtension(strF).Substring(0, 8) + ".4CL";
           }
           // strFName is used as a regular expression, so its dots match any character.
           strFileData = Regex.Replace(strFileData, strFName, strF);
       }
       FileToCheck = new FileInfo(strTestFilename);
       // CreateText replaces any existing file at the chosen path.
       StreamWriter TestFile = FileToCheck.CreateText();
       TestFile.Write(strFileData);
       TestFile.Flush();
       TestFile.Close();
       saveFileDialog.Dispose();
       return strTestFilename;
     }
   }
   catch(Exception ex)
   {
     String strMessage = ex.ToString();
     throw ex;
   }
   return null;
 }
 /// <summary>
 /// Binary counterpart of WritetoPC: trims the buffer, writes it to stemname.4CL with a new XML
 /// header and a name field, and hands the trimmed buffer back through btFileData.
 /// </summary>
 public string WritetoPCByte(string strFileName, string strFileNum, string strPath, ref byte[] btFileData)
 {
   string strFile;
   string strTestFilename;

   string strDevFileName = strFileName;
   string strFName = Regex.Replace(strFileName, @".*\\", "");
   string strPath2 = Regex.Replace(strFileName, strFName, "");

   saveFileDialog = new SaveFileDialog();

   try
   {
     byte[] newBuffer = null;

     //remove last '\r\nOK\r\n' from the buffer
     int offset = GetArrayIndexOf(btFileData, "\r\nOK\r\n");
     // A result of 0 or -1 keeps the whole buffer. Otherwise offset + 3 bytes are kept: a match
     // starting at byte 10 gives offset 9 and keeps bytes 0 through 11.
     if (offset > 0)
     {
       newBuffer = new byte[offset+3]; //"OK<CR><NL>"
       for (int i = 0; i < offset + 3; i++)
         newBuffer[i] = btFileData[i];
     }
     else
     {
       newBuffer = new byte[btFileData.Length];
       btFileData.CopyTo(newBuffer, 0);
     }

     if (strFName.Length > 0)
     {
       strTestFilename = Path.Combine(strPath, System.IO.Path.GetFileNameWithoutExtension(strFName) + ".4CL");

       FileInfo FileToCheck = new FileInfo(strTestFilename);
       if (FileToCheck.Exists)
       {
         saveFileDialog.FileName = strTestFilename;
         saveFileDialog.InitialDirectory = strPath;
         saveFileDialog.Title = "File already Exists, Please rename it.";
         saveFileDialog.AddExtension = true;
         saveFileDialog.Filter = "EPOCH 4 Seies Collected Files (*.4CL)| *.4CL";
         if (saveFileDialog.ShowDialog() != DialogResult.OK)
           return null;
         string fname = saveFileDialog.FileName;
         if (fname != "")
         {
           strTestFilename = fname;
         }
       }
       strFile = Path.GetFileName(strTestFilename);
       /*
        * check and replace on the filename if it is not on eight symbols
       */
     
       if (strFileNum.Length == 0)
       {
         // strDevFileName keeps the full strFileName argument unless strFileNum is empty.
         strDevFileName = strFile;
         if (strDevFileName.Length > 12)
         {
           strDevFileName = System.IO.Path.GetFileNameWithoutExtension(strDevFileName).Substring(0, 8) + ".4CL";
         }
       }
       //read each byte from newBuffer and add it to file

       FileStream TestFile = new FileStream(strTestFilename, FileMode.Create);
       BinaryWriter TestWriter = new BinaryWriter(TestFile);

       string strXmlLine ;
       // A value that contains "JAPANESE" anywhere gets shift-jis. strDevLanguage must not be
       // null.
       if (strDevLanguage.IndexOf("JAPANESE", 0) > -1)
         strXmlLine = "<?xml version=\"1.0\" encoding=\"shift-jis\"?>";
       else
         strXmlLine = "<?xml version=\"1.0\" encoding=\"windows-1251\"?>";
       strXmlLine = strXmlLine.PadRight(80, ' '); //80 => max length of all known before evoid line in file
       // BinaryWriter uses UTF-8 by default, so the ASCII header is 80 bytes and the '\r' makes
       // 81, matching where the copy below resumes.
       TestWriter.Write(strXmlLine.ToCharArray());
       TestWriter.Write('\r') ;
       // Bytes 81 to 173 are copied unchanged, so newBuffer needs at least 174 bytes.
       for (int i = 81; i < 174; i++) //part 2 of head
         TestWriter.Write(newBuffer[i]);

       // Short stems are padded with underscores: "AB" becomes "AB______.4CL", 12 characters,
       // which fills the 12 source bytes skipped below.
       string strProbeName = System.IO.Path.GetFileNameWithoutExtension(strDevFileName);
       strProbeName = strProbeName.PadRight(8, '_');
       strProbeName += ".4CL";
       if (strFileNum.Length == 0)
         TestWriter.Write(strProbeName.ToCharArray());
       else         
         TestWriter.Write(strDevFileName.ToCharArray());

       // Source bytes 174 to 185 are skipped; the name written above takes their place.
       for (int i = 186; i < newBuffer.Length; i++)//the rest of the file after XML
         TestWriter.Write(newBuffer[i]);
       TestFile.Close();
       saveFileDialog.Dispose();
       btFileData = newBuffer;
       return strTestFilename;
     }
   }
   catch (Exception ex)
   {
     String strMessage = ex.ToString();
     throw ex;
   }
   return null;
 }

 }

 /// <summary>
 /// Wraps an ArrayList with an enumerator that throws once the list changes through Add or Clear.
 /// DirectoryData is held as a plain string.
 /// </summary>
 public class EP4FileInfoCollection : System.Collections.IEnumerable
 {
  protected ArrayList	m_arEP4FileInfo ;
  /// <summary>
  /// One flag shared by every enumerator of this collection; Add and Clear set it, and
  /// GetEnumerator or Reset clear it for all of them.
  /// </summary>
  protected bool m_bDirty ;
  protected string m_strData ;

  public EP4FileInfoCollection()
  {
   m_arEP4FileInfo = new ArrayList() ;
   m_bDirty = false ;
  }
  public System.Collections.IEnumerator GetEnumerator()
  {
   m_bDirty = false;
   return new EP4FileInfoEnumerator(this);
  }

  public class EP4FileInfoEnumerator : System.Collections.IEnumerator
  {
   protected int iPosition ;
   protected EP4FileInfoCollection collection ;
   public EP4FileInfoEnumerator(EP4FileInfoCollection collection)
   {
    this.collection = collection;
    iPosition = -1;
   }
   public object Current
   {
    get
    {
     // Throws before the first MoveNext, past the end, or after a change.
     if (iPosition < 0 || iPosition >= collection.m_arEP4FileInfo.Count ||collection.m_bDirty)
      throw new InvalidOperationException();
     return collection.m_arEP4FileInfo[iPosition];
    }
   }
   public void Reset()
   {
    collection.m_bDirty = false ;
    iPosition = -1;
   }
   public bool MoveNext()
   {
    if (collection.m_bDirty)
     throw new InvalidOperationException();
    iPosition++;
    return (iPosition < collection.m_arEP4FileInfo.Count);
   }
  }
  public string DirectoryData
  {
   get
   {
    return m_strData ;
   }
   set
   {
    m_strData = value ;
   }
  }
  /// <summary>
  /// Returns the index of the new item, as ArrayList.Add does.
  /// </summary>
  public int Add(object value)
  {
   m_bDirty = true ;
   return m_arEP4FileInfo.Add(value) ;
  }
  public void Clear()
  {
   m_bDirty = true ;
   m_arEP4FileInfo.Clear() ;
  }
  public int Count
  {
   get
   {
    return m_arEP4FileInfo.Count ;
   }
  }
 }
}
