/*
 * Declares the operations callers use to drive an attached instrument: connecting, reading
 * versions, directories, setups and probe data, and sending requests. Device implements them by
 * sending text commands and reading replies up to an end marker, and the Is...FlawDetector
 * properties choose which command set each read uses.
 */
#define PAN_NX//Application LannoDor NX
namespace Hardware
{
	using System;
	using System.Collections;
	using System.Resources;
	using System.Collections.Specialized;
	using System.IO.Ports;

	public delegate void EP4FileInfoEventHandler(object sender, EP4FileInfoEventArgs e);

	public partial interface Device_Interface
	{
		NameValueCollection DeviceSetupValues();

		int Connect(bool use433);
		int Connect(bool use433, string strInComPort, int nInBuadRate, MellaRa.ACC_TYPE eInAccType);

		void Disconnect();
		/// <summary>
		/// Returns an empty string and sets LastError to ERROR_OPEN_FILE when the port is closed or
		/// no reply arrives.
		/// </summary>
		string ReadAppSetup(string strCommand);

		bool IsConnected();


		void Initialize(MellaRa.DeviceType eDeviceType, string aComPort, int nBaudRate, MellaRa.ACC_TYPE eAccType, int nTimeOut, bool bControl);
		void Initialize(MellaRa.DeviceType eDeviceType, string aComPort, int nBaudRate, MellaRa.ACC_TYPE eAccType, int nTimeOut, bool bControl, MellaRa.DeviceCommType oCommType);

		bool DeviceConnect(string strComPort, int nBaudRate);

		Hashtable ReadSplashScreen();
		Hashtable ReadDGSProbeLibrary();
		Hashtable ReadDGSProbe(string p);

		/// <summary>
		/// Read the Device Version
		/// </summary>
		/// <returns>CGageVersionInfo</returns>
		CGageVersionInfo ReadDeviceVersion();

		/// <summary>
		/// Returns "0" on devices that are not Windows CE flaw detectors, as ReadDatabaseVersion
		/// does.
		/// </summary>
		string ReadOEMVersion();

		string ReadDatabaseVersion();

		bool ProbeNameExists(string strProbeName);

		bool SendRequest(string szRequest, out PasswordDatabase.AccessLevel pAccess);
		bool SendRequest(string szRequest);
		string SendRS232Request(string szRequest);

		/// <summary>
		/// Sync order: LoadSyncFileInfo sends the directory request, SetupFirstSyncFileInfo resets
		/// the position and returns the file count, then GetNextSyncFileInfo runs once per file.
		/// </summary>
		void LoadSyncFileInfo();
		int SetupFirstSyncFileInfo();
		EP4FileInfo GetNextSyncFileInfo();
		bool SendMacro(int a, int i);

		EP4FileInfoCollection DeviceDirectory { get; }
		bool IsFlawDetector { get; }
		bool IsEpoch4FlawDetector { get; }
		bool IsWindowsCeFlawDetector { get; }
		bool IsCompactFlawDetector { get; }

		Device.DeviceErrorFlag LastError { get; set; }
		int TimeOut { get; set; }
	}
}
