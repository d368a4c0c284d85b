/*
 * Reads and writes files kept in a per-program folder under the common application data folder,
 * named after the entry assembly. Most helpers cut a passed file name to its last path part before
 * combining it with that folder. SaveData opens a writer, writes the text, then flushes and closes
 * that writer.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace ObtaLio
{
	public class FileUtility
	{
		public static void SaveDeviceData(MellaRa.DeviceType eDevice,string strData)
		{
			try
			{
				// Writes "<device enum name>.txt", replacing any earlier content, and swallows any
				// error.
				SaveData(String.Format(@"{0}.txt",eDevice.ToString()),strData);
			}
			catch{}
		}
		public static void SaveData(string strFileName,string strData)
		{
			SaveData(strFileName,strData,false);
		}
		public static void SaveData(string strFileName,string strData,bool bAppend)
		{
			// A blank name gives a null writer, and then nothing is written.
			StreamWriter sw=OpenCommonApplicationDataFile(strFileName,bAppend);
			if(sw!=null)
			{
				sw.Write(strData);
				CloseCommonApplicationDataFile(sw);
			}
		}
		public static string GetCommonApplicationDataFile()
		{
			string strFile= Path.Combine(GetCommonApplicationDataFolder(), Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location));
			// The name is the entry file name plus ".xml", e.g. "Tool.exe.xml" for "Tool.exe".
			strFile+=".xml";
			AddFileSecurity(
				strFile,
				"Users",
				FileSystemRights.FullControl,
				AccessControlType.Allow);
			return strFile;
		}

		public static void AddFileSecurity(string fileName, string account, 
			FileSystemRights rights, AccessControlType controlType)
		{
			try
			{
				// Rights go to the account name translated from the well-known world SID (the
				// local name of Everyone). Any failure, such as a file that does not exist yet, is
				// ignored.
				SecurityIdentifier si=new SecurityIdentifier(WellKnownSidType.WorldSid,null);
				NTAccount nt=si.Translate(typeof(NTAccount)) as NTAccount;
				string str=nt.ToString();
				FileSecurity fileSecurity = File.GetAccessControl(fileName);
				fileSecurity.AddAccessRule(new FileSystemAccessRule(str, rights, controlType));
				File.SetAccessControl(fileName, fileSecurity);
			}
			catch{}
		}

		public static StreamWriter OpenCommonApplicationDataFile(string strFileName)
		{
			return FileUtility.OpenCommonApplicationDataFile(strFileName,false);
		}
		public static void DeleteApplicationDataFile(string strFileName)
		{
			if(strFileName.Trim()!="")
			{
				// Only the file name part is kept, so deletion happens in the common folder, and a
				// missing file is skipped.
				strFileName=Path.GetFileName(strFileName);
				string strFolder=Path.Combine(FileUtility.GetCommonApplicationDataFolder(), strFileName);
				if(File.Exists(strFolder))
					File.Delete(strFolder);
			}
		}
		public static StreamWriter OpenCommonApplicationDataFile(string strFileName,bool bAppend)
		{
			StreamWriter sw=null;
			if(strFileName.Trim()!="")
			{
				strFileName=Path.GetFileName(strFileName);
				string strFolder=Path.Combine(FileUtility.GetCommonApplicationDataFolder(), strFileName);
				// bAppend true adds to an existing file and false replaces it. The caller owns the
				// writer and releases it through CloseCommonApplicationDataFile.
				sw=new StreamWriter(strFolder,bAppend);
			}
			return sw;
		}
		public static void CloseCommonApplicationDataFile(StreamWriter sw)
		{
			if(sw!=null)
			{
				sw.Flush();
				sw.Close();
			}
		}
		public static void SetFileAttributes(string strFilename,FileAttributes eFileAttributes)
		{
			if(File.Exists(strFilename))
			{
				FileAttributes attributes=File.GetAttributes(strFilename);
				// Acts only when the file is currently read-only, and then replaces all of its
				// attributes with eFileAttributes; passing Normal clears read-only.
				if((attributes & FileAttributes.ReadOnly)== FileAttributes.ReadOnly)
				{
					File.SetAttributes(strFilename,eFileAttributes);
				}
			}
		}
		public static void  FileCopy (string strSourceName, string strDestinationName, Boolean bOverwrite)
		{
            strSourceName = Path.Combine(FileUtility.GetCommonApplicationDataFolder(), Path.GetFileName(strSourceName));
			strDestinationName=Path.Combine(FileUtility.GetCommonApplicationDataFolder(), Path.GetFileName(strDestinationName));
			// Both names end up in the common folder, and File.Copy throws if the target exists
			// while bOverwrite is false.
			File.Copy(strSourceName,strDestinationName,bOverwrite);
		}
		public static string GetCommonApplicationDataFolder()
		{
			string strFolder= System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			strFolder=Path.Combine(strFolder, Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location));
			if(!Directory.Exists(strFolder))
				Directory.CreateDirectory(strFolder);

			return strFolder;
		}
        public static void SetCommonApplicationFolderFileAttributes(string strFile, FileAttributes eAttributes)
        {
            string strFolder = FileUtility.GetCommonApplicationDataFolder();
            // strFile is combined as given, and attributes are set whether or not the file is
            // read-only.
            string strPath = Path.Combine(strFolder, strFile);
            if (File.Exists(strPath))
            {
                File.SetAttributes(strPath,eAttributes);
            }
        }
        public static string GetTemporaryDatabaseName(MellaRa.DeviceType eDevice)
        {
            string strFolder = FileUtility.GetCommonApplicationDataFolder();
            // Removes the "device_" text from the enum name and adds ".tmp"; the file itself is
            // not created.
            return Path.Combine(strFolder, eDevice.ToString().Replace("device_", "") + ".tmp");
        }
	}//End of FileUtility
}//End of namespace
