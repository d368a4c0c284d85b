/*
 * Gives a desktop program access to the SQL CE databases of an inspection instrument, either on a
 * Windows CE device reached through RAPI or as local .sdf copies, with a pipe, database,
 * connection and adapter for each database file. Callers issue text commands through SendRequest
 * or hashtable uploads through Send, then collect the results from RxData, RxBuffer or RxHtBuffer,
 * which return strings and hashtables that the request methods left in fields. Reading a survey
 * gathers its survey, criteria, point and per-reading child tables; writing one inserts a new
 * survey, remaps reading and probe keys and inserts the child rows. Most methods share m_strSql,
 * m_strtable and the adapters, so the order of calls matters.
 */
using OpenNETCF.Desktop.Communication;
using System;
using System.Collections;
using System.Text;
using System.Data;
using Primeworks.DesktopSqlCe;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using MellaRa;
using ObtaLio;

namespace CEAdapter
{
    /// <summary>
    /// Each database file has its own pipe, database, connection and adapter fields. The
    /// Open...Connection methods fill them, the Close methods set them back to null, and most
    /// public calls follow an open, query, close pattern. Many members write m_strtable and
    /// m_strSql, so a call that changes them also changes the name given to the next filled table.
    /// </summary>
    public class CWinCEAdapter
    {
        #region Data Members

        /// <summary>
        /// The same license object is given to every pipe and every connection the class creates,
        /// for all five database files.
        /// </summary>
        private Primeworks.DesktopSqlCe.License m_license = new Primeworks.DesktopSqlCe.License("Sample Licensee", "LICENSE-KEY-PLACEHOLDER");
        /// <summary>
        /// The Datalogger fields serve surveys, criteria and readings. Most read and write methods
        /// replace this adapter's Select, Insert, Update or Delete command, so only the command set
        /// by the latest call is current.
        /// </summary>
        private SqlCeDataAdapter m_DataloggerAdapter;
        private SqlCeConnection m_DataloggerConnection;
        private SqlCeDatabase m_DataloggerDbase;
        private Pipe m_DataloggerPipe;
        /// <summary>
        /// The Parameter fields serve the General table, the editable parameter and value lists and
        /// the measurement schemes.
        /// </summary>
        private SqlCeDataAdapter m_ParameterAdapter;
        private SqlCeConnection m_ParameterConnection;
        private SqlCeDatabase m_ParameterDbase;
        private Pipe m_ParameterPipe;
        /// <summary>
        /// The Probe fields serve the DGS probe library: the Probe, ProbeSingleParameters,
        /// ProbeDualParameters and ProbeType tables.
        /// </summary>
        private SqlCeDataAdapter m_ProbeAdapter;
        private SqlCeConnection m_ProbeConnection;
        private SqlCeDatabase m_ProbeDbase;
        private Pipe m_ProbePipe;

        /// <summary>
        /// The last SQL text that was built. Several methods build a query here and later read it
        /// back (IsProbeUsedInReadings and ReadAllSurveyReadings do), so its contents between calls
        /// matter.
        /// </summary>
        private string m_strSql = "";
        /// <summary>
        /// Name given to every DataTable and DataSet that FillDataTable and FillDataSet create.
        /// Callers set it before a fill so that the result carries the expected table name.
        /// </summary>
        private string m_strtable = "";
        /// <summary>
        /// Set to false by UpdateDeviceDll when no device is found or RAPI fails; the IsConnected
        /// getter overwrites it with the current device check.
        /// </summary>
        private bool m_bConnected = false;
        /// <summary>
        /// Error text and code for the current call. ClearError resets both at the start of
        /// SendRequest, Send, RxBuffer and RxHtBuffer, so they describe only the latest command.
        /// </summary>
        private string m_strError = "";
        private CEAdapterError m_ceError = CEAdapterError.NONE;
        /// <summary>
        /// RAPI session used only by UpdateDeviceDll for the epochxt type, to check files and copy
        /// the helper library.
        /// </summary>
        private RAPI m_rapi;
        /// <summary>
        /// Starts as device_none. The device constructor sets it from its long argument; for local
        /// copies ReadDatabaseVersion derives it from DatabaseType.
        /// </summary>
        private DeviceType m_eDeviceType = MellaRa.DeviceType.device_none;
        private SqlCeDataReader m_Reader = null;

        /// <summary>
        /// Filled by ReadSurvey under the keys DatabaseVersion, Survey, Criteria, CustomPoints,
        /// ElevationPoints and Reading; RxHtBuffer("FILEREAD") returns this same hashtable.
        /// </summary>
        private Hashtable m_htSurveyDatasets = new Hashtable();
        /// <summary>
        /// Filled by ReadAllSurveyReadings; it holds the parameter set, the ReadingSurvey key set,
        /// the per-table map under "Readings" and under the survey key text, the OEM type and the
        /// list of reading tables.
        /// </summary>
        private Hashtable m_htReadingDatasets = new Hashtable();
        /// <summary>
        /// Shared by the editable parameter, reading type and measurement scheme readers. Each read
        /// replaces it, so RxHtBuffer returns whatever the most recent of those requests left.
        /// </summary>
        private Hashtable m_htValueList = new Hashtable();
        /// <summary>
        /// Filled by either ReadDGSProbeLibrary overload; the full read stores DataTables and the
        /// read by name stores DataRows.
        /// </summary>
        private Hashtable m_htProbeLibrary = new Hashtable();
        /// <summary>
        /// Holds the General table under the key SPLASHSCREEN after ReadGeneralTable.
        /// </summary>
        private Hashtable m_htGeneral = new Hashtable();
        private ArrayList m_arCalRdgTables = new ArrayList();
        /// <summary>
        /// Child tables of Reading found in the schema, meaning every table with a ReadingKey
        /// column except Reading itself. Writing and reading survey files loop over this list in
        /// order.
        /// </summary>
        private ArrayList m_arRdgTables = new ArrayList();
        private ArrayList m_arCriteriaTables = new ArrayList();
        /// <summary>
        /// Reading tables whose names contain "Setup", apart from three display tables;
        /// ReadingsUseOptions checks whether an upload has rows in any of them.
        /// </summary>
        private ArrayList m_arOptionTables = new ArrayList();
        private ArrayList m_arLookupTables = new ArrayList();
        /// <summary>
        /// parameterID values read by ReadEditableParams. WriteEditableParams adds the "param_"
        /// prefix to its upload keys itself, so those keys are these names without it, such as
        /// "Vel".
        /// </summary>
        private ArrayList m_arEditableParams = new ArrayList();
        /// <summary>
        /// Each entry becomes a key of m_htProbeLibrary in the full library read; most are also the
        /// table to select from.
        /// </summary>
        private ArrayList m_arDgsProbeLibrary = new ArrayList();

        /// <summary>
        /// These start as bare file names; a constructor replaces them with device folder paths or
        /// local paths before any open.
        /// </summary>
        private string m_strDatalogger = "Datalogger.sdf";
        private string m_strParameter = "Parameter.sdf";
        private string m_strProbe = "Probe.sdf";
        /// <summary>
        /// The PA probe and PA wedge paths name the same file but each has its own pipe, database,
        /// connection and adapter, so both can be open at once.
        /// </summary>
        private string m_strPAProbe = "PAProbeWedge.sdf";
        private SqlCeDatabase m_PAProbeDbase;
        private Pipe m_PAProbePipe;
        private SqlCeDataAdapter m_PAProbeAdapter;
        private SqlCeConnection m_PAProbeConnection;
        private string m_strPAWedge = "PAProbeWedge.sdf";
        private SqlCeDatabase m_PAWedgeDbase;
        private Pipe m_PAWedgePipe;
        private SqlCeDataAdapter m_PAWedgeAdapter;
        private SqlCeConnection m_PAWedgeConnection;
        /// <summary>
        /// Progress form for long reads and writes. ReadAllSurveyReadings and
        /// WriteSurveyReadingTables replace it with a form sized to their step counts.
        /// </summary>
        private frmProgress frm = new frmProgress();
        private string m_strDatabaseVersion = "";
        /// <summary>
        /// Parsed copy of the version. The default Version is 0.0, so the Major switches fall to
        /// their default branches until a version has been read.
        /// </summary>
        private Version m_cDatabaseVersion = new Version();
        /// <summary>
        /// Gage type from DatabaseInfo: -1 while or when it cannot be read, and read by
        /// DatabaseType.
        /// </summary>
        private int m_iGageType = 0;
        /// <summary>
        /// OEM type, -1 until ReadOEMType has run once. The value 2 turns on key-ordered listing,
        /// the 12-hour read limit, overwriting and date stamping of uploads.
        /// </summary>
        private int m_iOem = -1;
        /// <summary>
        /// True when the databases are local files. It selects local pipes over RAPI and keeps the
        /// Datalogger connection open between calls.
        /// </summary>
        private bool m_bLocalDatabase = false;
        /// <summary>
        /// Semicolon-separated directory text built by GetDeviceDirectory and returned by
        /// DeviceDirectory.
        /// </summary>
        private string m_strDirInfo = "";
        /// <summary>
        /// Directory records from the last directory query; GetNextAFDDeviceDirectoryInfo walks
        /// them with m_CurSurveyIndex.
        /// </summary>
        private DataRecords.CGageViewSurveyRecord cSurvey = null;
        private int m_CurSurveyIndex = 0;
        /// <summary>
        /// Text answer of the last request, returned by RxData and by RxBuffer for commands that
        /// have no case of their own.
        /// </summary>
        private string m_strRxData = "";
        /// <summary>
        /// Device path of the helper library that UpdateDeviceDll copies when it is missing.
        /// </summary>
        private string strDeviceRemFile = @"\Windows\RemSqlCe.1.54.dll";
        /// <summary>
        /// Table name to schema record map, rebuilt by WriteBinaryData before it serializes any
        /// table.
        /// </summary>
        private Hashtable m_htTableSchema = new Hashtable();
        /// <summary>
        /// Last uploaded file hashtable. WriteSurveyTable reads the waveform table from it, so
        /// WriteSurveyFile stores the upload here before writing the survey row.
        /// </summary>
        private Hashtable m_htFile = new Hashtable();

        #endregion Data Members

        #region Constructors

        /// <summary>
        /// The long is cast straight to DeviceType. The paths are set first, because
        /// ReadDatabaseVersion opens m_strDatalogger. A version string that Version cannot parse
        /// throws here; the catch records it in m_strError.
        /// </summary>
        public CWinCEAdapter(long iDevice)
        {
            m_eDeviceType = (DeviceType)iDevice;
            UpdateDeviceDll();
            InitTableArrays();
            try
            {
                if (ReadDatabaseVersion() != "") m_cDatabaseVersion = new Version(m_strDatabaseVersion);
            }
            catch (Exception e)
            {
                m_strError = e.Message;
                m_bConnected = false;
            }
        }

        /// <summary>
        /// For local copies, companion databases are looked for beside the Datalogger file. A file
        /// named BackupDB.sdf uses companions with a "Backup" prefix, such as BackupProbe.sdf.
        /// </summary>
        public CWinCEAdapter(string strDatabase, bool bLocal)
        {
            // The table name lists are built before any path work. m_eDeviceType stays device_none
            // until ReadDatabaseVersion derives it from the file.
            InitTableArrays();
            m_bLocalDatabase = bLocal;
            if (m_bLocalDatabase)
            {
                cSurvey = null;
                // For a bare file name the directory is empty, and the companion paths become
                // names with a leading backslash, such as \Probe.sdf.
                string strPath = Path.GetDirectoryName(strDatabase);

                // A root folder comes back with its separator, such as "C:\"; trimming it keeps a
                // single backslash, giving "C:\Probe.sdf".
                if (strPath.EndsWith("\\"))
                    strPath = strPath.Substring(0, strPath.Length - 1);

                m_strDatalogger = strDatabase;
                // The comparison is exact and case-sensitive, so "backupdb.sdf" uses the plain
                // companion names.
                string strBackup = (Path.GetFileName(m_strDatalogger) == "BackupDB.sdf") ? "Backup" : "";
                m_strProbe = strPath + "\\" + strBackup + "Probe.sdf";
                m_strParameter = strPath + "\\" + strBackup + "Parameter.sdf";
                m_strPAProbe = strPath + "\\" + strBackup + "PAProbeWedge.sdf";
                m_strPAWedge = strPath + "\\" + strBackup + "PAProbeWedge.sdf";
                // An unreadable database has no version and keeps the default one.
                if (ReadDatabaseVersion() != "") m_cDatabaseVersion = new Version(m_strDatabaseVersion);
            }

            // For a non-local database this is the first version read. It goes over RAPI with the
            // bare default file names, because only the local branch sets paths.
            if (ReadDatabaseVersion() != "") m_cDatabaseVersion = new Version(m_strDatabaseVersion);
            // For local files ReadDatabaseVersion leaves the connection open, so this returns true
            // at once through the open pipe check; for devices it opens again.
            bool bValid = OpenDataloggerConnection();

            if (bValid)
            {
                // The schema is loaded in full here. ReadDatabaseVersion has already run by this
                // point, so m_strDatabaseVersion holds the stored version whenever it could be
                // read.
                InitializeReadingTables(true);
            }

            // This last read runs after the reading tables are known, so the local device type
            // derived through DatabaseType sees the current table list, including any CScanData
            // table.
            m_strDatabaseVersion = ReadDatabaseVersion();
        }

        /// <summary>
        /// For the epochxt type, the device's own Datalogger is used when present and Default.sdf
        /// otherwise, and the SQL CE helper library is copied to the device if it is not already
        /// there. Host types use the storage card folder.
        /// </summary>
        private void UpdateDeviceDll()
        {
            // Device types other than the four listed leave the folder empty, and every path
            // becomes a bare name such as "Datalogger.sdf".
            string strFolder = "";
            switch (m_eDeviceType)
            {
                case MellaRa.DeviceType.device_epochxt:
                    strFolder = "\\DiskOnChip\\";
                    break;
                case MellaRa.DeviceType.device_host640:
                case MellaRa.DeviceType.device_host1280:
                case MellaRa.DeviceType.device_host3280:
                    strFolder = "\\Storage Card\\";
                    break;
            }

            if (m_eDeviceType == MellaRa.DeviceType.device_epochxt)
            {
                // This RAPI session is used only to check for files and copy the library and is
                // then disconnected; the databases open later through their own pipes.
                m_rapi = new RAPI();
                try
                {
                    if (m_rapi.DevicePresent)
                    {
                        m_rapi.Connect(true);
                        // The library is copied only when no file exists at that device path, so
                        // any copy already there is kept as it is.
                        if (!m_rapi.DeviceFileExists(strDeviceRemFile))
                        {
                            // The source is the folder of the running assembly, so
                            // RemSqlCe.1.54.dll has to be installed beside it.
                            string strRemFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                            strRemFile += "\\RemSqlCe.1.54.dll";
                            m_rapi.CopyFileToDevice(strRemFile, strDeviceRemFile);
                        }

                        if (m_rapi.DeviceFileExists(strFolder + "Datalogger.sdf"))
                        {
                            m_strDatalogger = strFolder + "Datalogger.sdf";
                            m_strParameter = strFolder + "Parameter.sdf";
                        }
                        else
                        {
                            m_strDatalogger = strFolder + "Default.sdf";
                            m_strParameter = strFolder + "Default.sdf";
                        }
                        m_rapi.Disconnect();
                    }
                    else
                    {
                        // No device: the flag is cleared, and the paths below are still set so
                        // that later opens fail against them.
                        m_bConnected = false;
                    }
                }
                catch
                {
                    m_bConnected = false;
                }
            }
            else
            {
                // Host types always use Datalogger.sdf in the storage card folder, without
                // checking that it exists.
                m_strDatalogger = strFolder + "Datalogger.sdf";
            }

            // This line runs after the branch above and always sets the Parameter path to
            // Parameter.sdf, replacing the Default.sdf choice.
            m_strParameter = strFolder + "Parameter.sdf";
            // Probe and PA paths are built the same way for every device type.
            m_strProbe = strFolder + "Probe.sdf";
            m_strPAProbe = strFolder + "PAProbeWedge.sdf";
            m_strPAWedge = strFolder + "PAProbeWedge.sdf";
        }

        /// <summary>
        /// Fills the fixed name lists. m_arRdgTables is left empty here and is filled from the
        /// database schema by InitializeReadingTables.
        /// </summary>
        private void InitTableArrays()
        {
            m_arCalRdgTables = new ArrayList();
            m_arCalRdgTables.Add("ReadingEx");
            m_arCalRdgTables.Add("Comment");
            m_arCalRdgTables.Add("Waveform");
            m_arCalRdgTables.Add("PeakWaveForm");
            m_arCalRdgTables.Add("Measurement");
            m_arCalRdgTables.Add("Gates");
            m_arCalRdgTables.Add("STATUS");
            m_arCalRdgTables.Add("Calibration");
            m_arCalRdgTables.Add("DGSSetup");
            m_arCalRdgTables.Add("DacSetup");
            m_arCalRdgTables.Add("DACArrays");

            // Empty on purpose; the reading tables come from the schema, which can differ between
            // database versions.
            m_arRdgTables = new ArrayList();

            m_arCriteriaTables = new ArrayList();
            m_arCriteriaTables.Add("CustomPoints");
            m_arCriteriaTables.Add("ElevationPoints");

            m_arLookupTables = new ArrayList();
            m_arLookupTables.Add("CriteriaType");
            m_arLookupTables.Add("Units");
            m_arLookupTables.Add("Resolution");
            m_arLookupTables.Add("ADT");
            m_arLookupTables.Add("ProbeType");
            m_arLookupTables.Add("PulserType");
            m_arLookupTables.Add("Damping");
            m_arLookupTables.Add("RectifyType");
            m_arLookupTables.Add("TransmissionMode");
            m_arLookupTables.Add("FilterType");
            m_arLookupTables.Add("MeasurementModeType");
            m_arLookupTables.Add("AlarmType");
            m_arLookupTables.Add("FloatLevel");
            m_arLookupTables.Add("GatePolarity");

            m_arEditableParams = new ArrayList();
            // These match parameterID values in the Parameter database's parameter table.
            m_arEditableParams.Add("param_BaseGain");
            m_arEditableParams.Add("param_GainStep");
            m_arEditableParams.Add("param_Reject");
            m_arEditableParams.Add("param_Zero");
            m_arEditableParams.Add("param_Freq");
            m_arEditableParams.Add("param_Vel");
            m_arEditableParams.Add("param_Range");
            m_arEditableParams.Add("param_Delay");
            m_arEditableParams.Add("param_Angle");
            m_arEditableParams.Add("param_Thick");
            m_arEditableParams.Add("param_AutoXX");

            m_arDgsProbeLibrary = new ArrayList();
            // The Straight and Angle entries have no table of their own: both select from
            // ProbeSingleParameters, split by Angle.
            m_arDgsProbeLibrary.Add("Probe");
            m_arDgsProbeLibrary.Add("ProbeDualParameters");
            m_arDgsProbeLibrary.Add("ProbeRegistration");
            m_arDgsProbeLibrary.Add("ProbeSingleParametersStraight");
            m_arDgsProbeLibrary.Add("ProbeSingleParametersAngle");
            m_arDgsProbeLibrary.Add("ProbeType");
        }

        /// <summary>
        /// The schema is reloaded only when asked, or when no reading tables have been found yet.
        /// </summary>
        private void InitializeReadingTables(bool bReinit)
        {
            // LoadSchema is called on m_DataloggerDbase directly, so the Datalogger database must
            // already be open when a reload is needed.
            if (bReinit || m_arRdgTables.Count == 0)
            {
                m_DataloggerDbase.LoadSchema();
                InitializeReadingTables(m_DataloggerDbase.Tables);
            }
        }

        private void InitializeReadingTables(SqlCeTableCollection tables)
        {
            // Both lists are cleared first, so a reload replaces the earlier contents rather than
            // adding to them.
            m_arRdgTables.Clear();
            m_arOptionTables.Clear();

            foreach (SqlCeTable table in tables)
            {
                // Each table's own schema has to be loaded before its Columns can be checked for
                // ReadingKey.
                table.LoadSchema();
                // A reading table is any table with a ReadingKey column. Those whose name contains
                // "Setup" also count as option tables, apart from the display and B-scan setups
                // removed below.
                if (table.Columns.Contains("ReadingKey"))
                {
                    m_arRdgTables.Add(table.Name);

                    // The match is case-sensitive and anywhere in the name; for example, a
                    // DGSSetup table with a ReadingKey column goes into both lists.
                    if (table.Name.Contains("Setup"))
                        m_arOptionTables.Add(table.Name);
                }
            }

            // Reading is the parent table itself and is written separately, so it is taken out of
            // the child table list.
            if (m_arRdgTables.Contains("Reading")) m_arRdgTables.Remove("Reading");
            // These display setups are reading tables but are not treated as option data by
            // ReadingsUseOptions.
            if (m_arOptionTables.Contains("MeasurementDisplaySetup")) m_arOptionTables.Remove("MeasurementDisplaySetup");
            if (m_arOptionTables.Contains("BscanSetup")) m_arOptionTables.Remove("BscanSetup");
            if (m_arOptionTables.Contains("MeasurementsDisplaySetup")) m_arOptionTables.Remove("MeasurementsDisplaySetup");

            // On the first call from the constructor, m_strDatabaseVersion is still empty, so this
            // removal applies only when the tables are set up again later.
            if (m_strDatabaseVersion == "1.2.0.0")
            {
                if (m_arRdgTables.Contains("Gates")) m_arRdgTables.Remove("Gates");
            }
        }
        #endregion Constructors

        #region Connections

        #region Open Connections

        private bool OpenParameterConnection()
        {
            bool bReturn = false;
            // An open pipe is taken to mean a live connection, and the existing database,
            // connection and adapter are reused. Only a fresh open creates a new adapter, which
            // drops any commands set on the old one.
            if (m_ParameterPipe != null) if (m_ParameterPipe.IsOpen) bReturn = true;
            if (!bReturn)
            {
                if (OpenDatabase(m_strParameter, ref m_ParameterDbase, ref m_ParameterPipe))
                {
                    if (OpenConnection(m_ParameterDbase, ref m_ParameterConnection))
                    {
                        m_ParameterAdapter = new SqlCeDataAdapter();
                        bReturn = true;
                    }
                }
            }

            return bReturn;
        }

        private bool OpenDataloggerConnection()
        {
            bool bReturn = false;
            try
            {
                // The local and device branches below run the same steps; OpenDatabase itself
                // chooses a local or RAPI pipe from m_bLocalDatabase. Any exception gives false.
                if (m_DataloggerPipe != null) if (m_DataloggerPipe.IsOpen) bReturn = true;
                if (!bReturn)
                {
                    if (m_bLocalDatabase)
                    {
                        if (OpenDatabase(m_strDatalogger, ref m_DataloggerDbase, ref m_DataloggerPipe))
                        {
                            if (OpenConnection(m_DataloggerDbase, ref m_DataloggerConnection))
                            {
                                bReturn = true;
                                m_DataloggerAdapter = new SqlCeDataAdapter();
                            }
                        }
                    }
                    else
                    {
                        if (OpenDatabase(m_strDatalogger, ref m_DataloggerDbase, ref m_DataloggerPipe))
                        {
                            if (OpenConnection(m_DataloggerDbase, ref m_DataloggerConnection))
                            {
                                bReturn = true;
                                m_DataloggerAdapter = new SqlCeDataAdapter();
                            }
                        }
                    }
                }
            }
            catch
            {
                bReturn = false;
            }
            return bReturn;
        }

        private bool OpenProbeConnection()
        {
            bool bReturn = false;
            // Same pattern as the Parameter open: a live pipe reuses the current objects, and
            // otherwise a new database, connection and adapter are made.
            if (m_ProbePipe != null)
                if (m_ProbePipe.IsOpen)
                    bReturn = true;

            if (!bReturn)
            {
                if (OpenDatabase(m_strProbe, ref m_ProbeDbase, ref m_ProbePipe))
                {
                    if (OpenConnection(m_ProbeDbase, ref m_ProbeConnection))
                    {
                        bReturn = true;
                        m_ProbeAdapter = new SqlCeDataAdapter();
                    }
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Opens PAProbeWedge.sdf through the PA probe pipe; the wedge open below uses the same
        /// file with a separate pipe.
        /// </summary>
        private bool OpenPAProbeConnection()
        {
            bool bReturn = false;
            if (m_PAProbePipe != null) if (m_PAProbePipe.IsOpen) bReturn = true;
            if (!bReturn)
            {
                if (OpenDatabase(m_strPAProbe, ref m_PAProbeDbase, ref m_PAProbePipe))
                {
                    if (OpenConnection(m_PAProbeDbase, ref m_PAProbeConnection))
                    {
                        bReturn = true;
                        m_PAProbeAdapter = new SqlCeDataAdapter();
                    }
                }
            }
            return bReturn;
        }

        private bool OpenPAWedgeConnection()
        {
            bool bReturn = false;
            if (m_PAWedgePipe != null) if (m_PAWedgePipe.IsOpen) bReturn = true;
            if (!bReturn)
            {
                if (OpenDatabase(m_strPAWedge, ref m_PAWedgeDbase, ref m_PAWedgePipe))
                {
                    if (OpenConnection(m_PAWedgeDbase, ref m_PAWedgeConnection))
                    {
                        bReturn = true;
                        m_PAWedgeAdapter = new SqlCeDataAdapter();
                    }
                }
            }
            return bReturn;
        }
        /// <summary>
        /// Wraps an already opened database in a licensed connection. It returns true only when the
        /// state reaches Open; an exception stores its message in m_strError and returns false.
        /// </summary>
        private bool OpenConnection(SqlCeDatabase db, ref SqlCeConnection conn)
        {
            bool bReturn = false;
            try
            {
                // Any connection already held in conn is replaced without being closed here.
                conn = new SqlCeConnection(db);
                conn.License = m_license;
                conn.Open();

                // The result is read from the connection state rather than assumed after Open
                // returns.
                bReturn = conn.State == ConnectionState.Open ? true : false;
            }
            catch (Exception e)
            {
                m_strError = e.Message;
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Local files use a 30 s pipe timeout, and RAPI uses 50 s. A failed remote open is tried
        /// once more with FlushInterval set to 1.
        /// </summary>
        private bool OpenDatabase(string strDatabase, ref SqlCeDatabase db, ref Pipe pipe)
        {
            bool bReturn = false;
            try
            {
                if (m_bLocalDatabase)
                {
                    // A missing local file returns false without setting m_strError, so LastError
                    // can be empty after this failure.
                    if (File.Exists(strDatabase))
                    {
                        // The pipe is reused when it already exists; only the database object is
                        // created again.
                        if (pipe == null)
                        {
                            pipe = new Pipe(m_license);
                            pipe.Timeout = 30000;
                            pipe.OpenLocal();
                        }
                        // A new SqlCeDatabase object is made on every call, and whatever db held
                        // before is overwritten without being closed.
                        db = new SqlCeDatabase(pipe, strDatabase);
                        bReturn = db.Open();
                    }
                }
                else
                {
                    // A RAPI pipe is opened once per database and kept until ClosePipe sets it
                    // back to null.
                    if (pipe == null)
                    {
                        pipe = new Pipe(m_license);
                        pipe.Timeout = 50000;
                        pipe.OpenRAPI();
                    }
                    db = new SqlCeDatabase(pipe, strDatabase);
                    bReturn = db.Open();
                    if (!bReturn)
                    {
                        db.FlushInterval = 1;
                        bReturn = db.Open();
                    }
                }
            }
            catch (Exception e)
            {
                m_strError = e.Message;
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Text of the last failure, or empty after ClearError.
        /// </summary>
        public string LastError
        {
            get { return m_strError; }
        }

        /// <summary>
        /// Each read checks the device again through RAPI and updates the connected flag.
        /// </summary>
        public bool IsConnected
        {
            // A new RAPI object is made on each read; it only checks DevicePresent and opens no
            // connection.
            get
            {
                RAPI rapi = new RAPI();
                m_bConnected = rapi.DevicePresent;
                return m_bConnected;
            }
        }

        public CEAdapterError ErrorFlag
        {
            get { return m_ceError; }
        }
        #endregion Open Connections

        /// <summary>
        /// Sends a request to the device
        /// </summary>
        /// <param name="str"> Part1?Part2?Part3?Part4 </param>
        public bool SendRequest(string str)
        {
            // Clearing first means that LastError and ErrorFlag describe only this request.
            ClearError();
            bool iSuccess = true;
            // The whole request is upper-cased, arguments included; for example "fileread?abc"
            // reads the survey named "ABC".
            string strReq = str.ToUpper();
            // Parts after the command are positional. Commands that need an argument index
            // arSplit[1] directly, so a request without one throws IndexOutOfRangeException to the
            // caller.
            string[] arSplit = strReq.Split('?');
            string strCmd = arSplit[0];
            switch (strCmd)
            {
                case "ER":
                case "FILEDIR":
                    // Only the connection is opened here; the directory text is built when
                    // RxBuffer or RxHtBuffer is called with the same command.
                    m_strtable = "Survey";
                    // The connection stays open after this request; RxBuffer closes it after
                    // building the directory.
                    OpenDataloggerConnection();
                    break;
                case "FILEREAD":
                    OpenDataloggerConnection();
                    // A third part, when given, is the reference date and time for the OEM 2
                    // twelve-hour check; otherwise ReadSurvey uses the current time.
                    if (arSplit.Length > 2)
                        iSuccess = ReadSurvey(arSplit[1], arSplit[2]);
                    else
                        iSuccess = ReadSurvey(arSplit[1]);
                    // For local databases this close does nothing, so the Datalogger connection
                    // stays open for later requests.
                    CloseDatatloggerConnection();
                    break;
                case "FILEREADINGS":
                    // The read data waits in m_htReadingDatasets until RxHtBuffer("FILEREADINGS")
                    // collects it.
                    if (OpenDataloggerConnection()) iSuccess = this.ReadAllSurveyReadings(arSplit[1]);
                    CloseDatatloggerConnection();
                    break;
                case "FILEWRITE":
                case "FILEOVERWRITE":
                    // Writes are done through Send with a hashtable; through SendRequest these
                    // commands do nothing and report success.
                    break;
                case "EDITABLEPARAMS":
                case "EP":
                    ReadEditableParams();
                    break;
                case "PE":
                    ReadDGSProbeLibrary();
                    break;
                case "SPLASHSCREEN":
                    ReadGeneralTable();
                    break;
                case "PROBEDELETE":
                    // The result of the delete is not passed on, so PROBEDELETE always returns
                    // true from this method.
                    DeleteDGSProbe(arSplit[1]);
                    break;
                case "PROBEREAD":
                    ReadDGSProbeLibrary(arSplit[1]);
                    break;
                case "PROBEEXIST":
                    iSuccess = ProbeNameExists(arSplit[1]);
                    break;
                case "FILEDELETE":
                    OpenDataloggerConnection();
                    iSuccess = DeleteFile(arSplit[1]);
                    CloseDatatloggerConnection();
                    break;
                case "OEM":
                    // The OEM type is read once; later requests only put the cached value into
                    // RxData.
                    if (m_iOem == -1)
                    {
                        if (OpenDataloggerConnection())
                        {
                            this.ReadOEMType();
                            this.CloseDatatloggerConnection();
                        }
                        else
                            iSuccess = false;
                    }
                    else
                        m_strRxData = m_iOem.ToString();
                    // A failed open leaves iSuccess false and RxData unchanged.
                    break;
                case "DBVERSION":
                    // An empty version means it was never read, so it is read now;
                    // ReadDatabaseVersion also puts the version text into RxData.
                    if (m_strDatabaseVersion == "")
                    {
                        OpenDataloggerConnection();
                        ReadDatabaseVersion();
                        CloseDatatloggerConnection();
                    }
                    else
                        m_strRxData = m_strDatabaseVersion;
                    break;
                case "DEVICEREADINGTYPES":
                    ReadReadingTypes();
                    break;
                case "MEASSCHEMES":
                    iSuccess = ReadMeasurementSchemeTable();
                    break;
                case "MEASSCHEMEDELETE":
                    iSuccess = DeleteMeasurementScheme(arSplit[1]);
                    break;
                default:
                    // Unknown commands return false without setting an error code.
                    iSuccess = false;
                    break;
            }

            return iSuccess;
        }

        #endregion Connections

        #region General Methods

        public void ClearError()
        {
            m_ceError = CEAdapterError.NONE;
            m_strError = "";
        }

        /// <summary>
        /// Doubles each single quote so that a value can sit inside a quoted SQL literal; for
        /// example a'b becomes a''b. Null gives an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Sends data to the device
        /// e.g., p = "FILEWRITE"
        /// </summary>
        /// <param name="p"> Command</param>
        public bool Send(string p, Hashtable htUploadFile)
        {
            ClearError();
            bool isSucess = true;
            // Only the command is upper-cased; the hashtable is passed on unchanged. An unknown
            // command leaves isSucess true.
            string str = p.ToUpper();
            switch (str)
            {
                case "FILEWRITE":
                    // Only FILEWRITE checks the open result and records ERROR_OPENING_DATABASE;
                    // the other Datalogger commands go on regardless.
                    if (OpenDataloggerConnection())
                    {
                        isSucess = WriteSurveyFile(htUploadFile);
                        CloseDatatloggerConnection();
                    }
                    else
                        m_ceError = CEAdapterError.ERROR_OPENING_DATABASE;
                    break;
                case "FILEOVERWRITE":
                    // OverWriteSurveyFile writes only for OEM type 2 and returns true without
                    // writing for any other OEM type.
                    OpenDataloggerConnection();
                    isSucess = OverWriteSurveyFile(htUploadFile);
                    CloseDatatloggerConnection();
                    break;
                case "SPLASHWRITE":
                    OpenDataloggerConnection();
                    isSucess = WriteSplashScreen(htUploadFile);
                    CloseDatatloggerConnection();
                    break;
                case "HEADERSWRITE":
                    OpenDataloggerConnection();
                    isSucess = WriteReportHeaders(htUploadFile);
                    CloseDatatloggerConnection();
                    break;
                case "EP":
                    // The Parameter and Probe writes open and close their own connections.
                    isSucess = WriteEditableParams(htUploadFile);
                    break;
                case "DGSPROBELIBRARY":
                    isSucess = WriteDGSProbe(htUploadFile);
                    break;
                case "MEASSCHEMES":
                    isSucess = WriteMeasurementSchemeTable(htUploadFile);
                    break;
            }
            return isSucess;
        }

        public string RxData
        {
            get { return m_strRxData; }
        }

        /// <summary>
        /// Gets the Device's File Name and File Description Information
        /// </summary>
        public string RxBuffer(string cmd)
        {
            // Meant to follow SendRequest with the same command. Here the command is compared as
            // given, without upper-casing, so callers must pass upper-case text.
            ClearError();
            string stBuff = "";
            switch (cmd)
            {
                case "ER":
                case "FILEDIR":
                    // The directory is rebuilt on each call, and the device connection left open
                    // by SendRequest is closed afterwards; for local files it stays open.
                    stBuff = this.GetDeviceDirectory();
                    this.CloseDatatloggerConnection();
                    break;
                case "FILEREAD":
                    stBuff = "OK";
                    break;
                case "FILEREADINGS":
                    stBuff = "OK";
                    break;
                case "SPLASHSCREEN":
                    stBuff = "OK";
                    break;
                default:
                    // Other commands return the text left by the last request, such as the OEM
                    // type or the database version.
                    stBuff = m_strRxData;
                    break;
            }
            return stBuff;
        }

        public Hashtable RxHtBuffer(string cmd)
        {
            ClearError();
            // The hashtables that come back are the class's own fields. An unknown command returns
            // a new empty hashtable.
            Hashtable htFiles = new Hashtable();
            string stBuff = "";
            switch (cmd)
            {
                case "FILEDIR":
                    stBuff = this.GetDeviceDirectory();
                    // Unlike RxBuffer, this case does not close the Datalogger connection, and
                    // "ER" is not handled here.
                    htFiles.Add("FILEDIR", stBuff);
                    break;
                case "FILEREAD":
                    htFiles = GetSurveyCriteriaTables();
                    break;
                case "FILEREADINGS":
                    htFiles = GetSurveyReadingTables();
                    break;
                case "EDITABLEPARAMS":
                case "EP":
                    htFiles = this.GetEditableParams();
                    break;
                case "PE":
                case "PROBEREAD":
                    htFiles = this.GetDGSProbeLibrary();
                    break;
                case "SPLASHSCREEN":
                    htFiles = GetGeneralTable();
                    break;
                case "DEVICEREADINGTYPES":
                    htFiles = GetReadingTypes();
                    break;
                case "MEASSCHEMES":
                    htFiles = GetMeasurementScheme();
                    break;
            }
            return htFiles;
        }

        private string GetDeviceDirectorySelectString()
        {
            // The inner joins list only surveys that have a Criteria row with a known criteria
            // type; a survey without criteria is left out of the directory.
            string strSql = "SELECT Survey.*, ";
            strSql += " CriteriaType.Description, Criteria.CriteriaTypeKey, ";
            strSql += " CriteriaType.CriteriaTypeKey  ";
            strSql += " FROM Survey INNER JOIN ";
            strSql += " Criteria ON Survey.SurveyKey = Criteria.SurveyKey INNER JOIN ";
            strSql += " CriteriaType ON Criteria.CriteriaTypeKey = CriteriaType.CriteriaTypeKey ";
            // OEM 2 lists files in key order; other OEMs list them by name.
            if(m_iOem == 2)
                strSql += "ORDER BY Criteria.SurveyKey"; 
            else
                strSql += "ORDER BY Survey.SurveyName, Criteria.SurveyKey"; 
            return strSql;
        }

        /// <summary>
        /// Prepares the record-by-record directory walk and returns the number of records, SNAPSHOT
        /// entries included, or 0 when the query failed or nothing was read.
        /// </summary>
        public int SetAFDDeviceDirectoryRequest()
        {
            bool bOk = false;
            if (m_DataloggerConnection == null)
            {
                // The result of this open is not checked; the State test below decides whether the
                // query runs.
                bOk = OpenConnection(m_DataloggerDbase, ref m_DataloggerConnection);
            }

            if(m_DataloggerConnection.State == ConnectionState.Open)
            {
                // The schema is reloaded before the query so that the database object reflects the
                // current tables.
                m_DataloggerDbase.LoadSchema();
                string strSql = GetDeviceDirectorySelectString();
                try
                {
                    // GetDataReader copies only this command's text and runs it on the Datalogger
                    // connection with its own timeout.
                    m_DataloggerAdapter.SelectCommand = new SqlCeCommand(strSql, m_DataloggerConnection);
                    SqlCeDataReader reader = GetDataReader();
                    cSurvey = new DataRecords.CGageViewSurveyRecord(reader);
                    // The walk restarts from the first record each time the directory is
                    // requested.
                    m_CurSurveyIndex = 0;
                    reader.Close();
                }
                catch
                {
                    m_ceError = CEAdapterError.ERROR_CONNECTING_TO_DEVICE;
                    m_strError = "Error Connecting to Device ...";
                }
            }
            if(cSurvey == null)
                return 0;
            else
                return cSurvey.Count;
        }

        /// <summary>
        /// Must follow SetAFDDeviceDirectoryRequest; each call moves one record on, so callers make
        /// at most as many calls as that count.
        /// </summary>
        public void GetNextAFDDeviceDirectoryInfo(ref string strFullName, ref string strWriteDate, ref string strWriteTime, ref string strNote, ref int iLength, ref int iSaved)
        {
            DataRecords.CGageViewSurveyInfo info = cSurvey.GetRecordAt(m_CurSurveyIndex);
            // SNAPSHOT entries are skipped, but the index still advances, so the count from
            // SetAFDDeviceDirectoryRequest includes them.
            if (info.Name.Trim().ToUpper() != "SNAPSHOT")
            {
                strFullName = info.Name;
                // The description is appended, so the caller passes an empty string to receive
                // only this record's text.
                strNote += info.Description;
                // Time and date are assigned crosswise here.
                strWriteDate = info.Time;
                strWriteTime = info.Date; ;
                // iLength receives the SurveyKey, not a size.
                iLength = info.SurveyKey;
                // Each record costs a COUNT query, which needs the Datalogger connection and
                // adapter open.
                iSaved = GetReadingCount(info.SurveyKey);
            }
            m_CurSurveyIndex++;
        }

        public string GetDeviceDirectory()
        {
            bool bOk = false;
            try
            {
                // Cleared first, so a failed query returns empty text; ReadDatabaseVersion treats
                // empty text for a local file as gage type -1.
                m_strDirInfo = "";
                if (m_DataloggerConnection == null)
                {
                    bOk = OpenConnection(m_DataloggerDbase, ref m_DataloggerConnection);
                }

                if (m_DataloggerConnection.State == ConnectionState.Open)
                {
                    string strSql = GetDeviceDirectorySelectString();
                    try
                    {
                        m_DataloggerAdapter.SelectCommand = new SqlCeCommand(strSql, m_DataloggerConnection);
                        SqlCeDataReader reader = GetDataReader();
                        // cSurvey is replaced, but m_CurSurveyIndex is not reset here, unlike in
                        // SetAFDDeviceDirectoryRequest.
                        cSurvey = new DataRecords.CGageViewSurveyRecord(reader);
                        reader.Close();

                        foreach (DataRecords.CGageViewSurveyInfo info in cSurvey.GetRecords())
                        {
                            if (info.Name.Trim().ToUpper() != "SNAPSHOT")
                            {
                                // Readings are counted per survey, one COUNT query for each listed
                                // survey.
                                int iCount = GetReadingCount(info.SurveyKey);
                                m_strDirInfo += info.Name + ";";
                                m_strDirInfo += info.Description + ";";
                                m_strDirInfo += info.Time + ";";
                                m_strDirInfo += info.Date + ";";
                                m_strDirInfo += info.SurveyKey.ToString() + ";";
                                // Each line holds name;description;time;date;key;reading count,
                                // followed by CRLF.
                                m_strDirInfo += iCount.ToString() + "\r\n";
                            }
                        }
                    }
                    catch
                    {
                        m_ceError = CEAdapterError.ERROR_CONNECTING_TO_DEVICE;
                        m_strError = "Error Connecting to Device ...";
                    }
                }
            }
            catch
            {
            }
            // Any exception in the outer try is swallowed, and the text built so far is returned.
            return m_strDirInfo;
        }

        public string DeviceDirectory
        {
            get { return m_strDirInfo; }
        }

        public DataRecords.CGageViewSurveyRecord GetSurveyRecords()
        {
            // The directory is built only on the first call; later calls return the cached
            // records.
            if (cSurvey == null)
            {
                string str = GetDeviceDirectory();
            }
            return cSurvey;
        }

        /// <summary>
        /// Sets the query on the chosen database's adapter and fills a table. That database must
        /// already be open, since its adapter and connection are used directly. Enum values other
        /// than these three return null.
        /// </summary>
        public DataTable FillDataTable(string strSql, DeviceDatabase eDatabase)
        {
            DataTable dt = null;
            switch (eDatabase)
            {
                case DeviceDatabase.Datalogger:
                    m_DataloggerAdapter.SelectCommand = new SqlCeCommand(strSql, m_DataloggerConnection);
                    dt = FillDataTable(m_DataloggerAdapter);
                    break;
                case DeviceDatabase.Parameters:
                    m_ParameterAdapter.SelectCommand = new SqlCeCommand(strSql, m_ParameterConnection);
                    dt = FillDataTable(m_ParameterAdapter);
                    break;
                case DeviceDatabase.Probe:
                    m_ProbeAdapter.SelectCommand = new SqlCeCommand(strSql, m_ProbeConnection);
                    dt = FillDataTable(m_ProbeAdapter);
                    break;
            }
            return dt;
        }

        public DataTable FillDataTable(SqlCeDataAdapter adapter)
        {
            // m_strtable names the result table, so it must be set before each fill. A failed fill
            // returns null.
            DataTable dt = new DataTable(m_strtable);
            try
            {
                adapter.Fill(dt);
            }
            catch
            {
                // Every failure, whatever its cause, is reported as ERROR_CONNECTING_TO_DEVICE.
                m_ceError = CEAdapterError.ERROR_CONNECTING_TO_DEVICE;
                m_strError = "Error Connecting to Device ...";
                dt = null;
            }
            return dt;
        }

        public DataSet FillDataSet(string strSql, DeviceDatabase eDatabase)
        {
            DataSet ds = null;
            switch (eDatabase)
            {
                case DeviceDatabase.Datalogger:
                    m_DataloggerAdapter.SelectCommand = new SqlCeCommand(strSql, m_DataloggerConnection);
                    ds = FillDataSet(m_DataloggerAdapter);
                    break;
                case DeviceDatabase.Parameters:
                    m_ParameterAdapter.SelectCommand = new SqlCeCommand(strSql, m_ParameterConnection);
                    ds = FillDataSet(m_ParameterAdapter);
                    break;
                case DeviceDatabase.Probe:
                    m_ProbeAdapter.SelectCommand = new SqlCeCommand(strSql, m_ProbeConnection);
                    ds = FillDataSet(m_ProbeAdapter);
                    break;
            }
            return ds;
        }

        /// <summary>
        /// There is no try here, so a failed fill throws to the caller, while the FillDataTable
        /// overload returns null. Callers such as GetCriteriaTable catch for this reason.
        /// </summary>
        public DataSet FillDataSet(SqlCeDataAdapter adapter)
        {
            DataSet ds = new DataSet(m_strtable);
            // The result table inside the set is named m_strtable, and callers read it as
            // Tables[0].
            adapter.Fill(ds, m_strtable);
            return ds;
        }

        /// <summary>
        /// Stores the reader in m_Reader and reports whether one was produced.
        /// </summary>
        public bool ExecuteReader()
        {
            m_Reader = this.GetDataReader();
            return m_Reader != null;
        }

        public SqlCeDataReader GetDataReader()
        {
            return GetDataReader(true);
        }

        public SqlCeDataReader GetDataReader(bool bExecute)
        {
            // With bExecute false the reader from the last run is returned without running
            // anything.
            if (bExecute)
            {
                // The query text is copied from the adapter's SelectCommand and run with a 750 s
                // timeout. A SqlCeException leaves the reader null.
                m_Reader = null;

                string strErr = "";

                try
                {
                    // A closed Datalogger connection is reopened. Only SqlCeException is caught,
                    // so other errors, such as a null connection, reach the caller.
                    if (m_DataloggerConnection.State == ConnectionState.Closed)
                    {
                        m_DataloggerConnection.Open();
                    }
                    // A new command is built from the adapter's query text, so no settings of the
                    // adapter's command other than its text are carried over.
                    SqlCeCommand cmd = new SqlCeCommand(m_DataloggerAdapter.SelectCommand.CommandText, m_DataloggerConnection);
                    cmd.CommandTimeout = 750;
                    m_Reader = cmd.ExecuteReader();
                }
                catch (SqlCeException e)
                {
                    // The message stays in this local variable; m_strError is not changed.
                    strErr = e.Message;
                }
            }
            return m_Reader;
        }

        #endregion General Methods

        #region Close Connections

        /// <summary>
        /// Each Close method closes the database and connection first and the pipe last, and sets
        /// all three fields back to null.
        /// </summary>
        public void ClosePAProbeConnection()
        {
            Close(ref m_PAProbeDbase, ref m_PAProbeConnection);
            ClosePipe(ref m_PAProbePipe);
        }

        public void ClosePAWedgeConnection()
        {
            Close(ref m_PAWedgeDbase, ref m_PAWedgeConnection);
            ClosePipe(ref m_PAWedgePipe);
        }

        public void CloseProbeConnection()
        {
            Close(ref m_ProbeDbase, ref m_ProbeConnection);
            ClosePipe(ref m_ProbePipe);
        }

        public void CloseParameterConnection()
        {
            Close(ref m_ParameterDbase, ref m_ParameterConnection);
            ClosePipe(ref m_ParameterPipe);
        }

        public void CloseDatatloggerConnection(bool bClose)
        {
            // With false nothing is closed; the parameterless overload passes false for local
            // databases.
            if (bClose)
            {
                Close(ref m_DataloggerDbase, ref m_DataloggerConnection);
                ClosePipe(ref m_DataloggerPipe);
            }
        }

        /// <summary>
        /// For local databases the connection is kept open between calls; only device connections
        /// are closed.
        /// </summary>
        public void CloseDatatloggerConnection()
        {
            this.CloseDatatloggerConnection(!m_bLocalDatabase);
        }

        /// <summary>
        /// Closes the Datalogger, Parameter and Probe databases and their pipes; the PA probe and
        /// PA wedge have their own close methods.
        /// </summary>
        public void Close()
        {
            Close(ref m_DataloggerDbase, ref m_DataloggerConnection);
            Close(ref m_ParameterDbase, ref m_ParameterConnection);
            Close(ref m_ProbeDbase, ref m_ProbeConnection);
            ClosePipe();
        }

        public void Close(bool bClose)
        {
            if (bClose)
            {
                Close();
            }
        }

        /// <summary>
        /// The database is closed before the connection, and each reference is set to null so that
        /// the next open builds new objects. An exception sets ERROR_CLOSING_DEVICE, and fields not
        /// yet reached keep their values.
        /// </summary>
        public void Close(ref SqlCeDatabase db, ref SqlCeConnection conn)
        {
            try
            {
                if (db != null)
                {
                    if (db.IsOpen)
                        db.Close();
                    db = null;
                }
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                    conn = null;
                }
            }
            catch (Exception e)
            {
                m_ceError = CEAdapterError.ERROR_CLOSING_DEVICE;
                m_strError = e.Message;
            }
        }

        private void ClosePipe()
        {
            ClosePipe(ref m_DataloggerPipe);
            ClosePipe(ref m_ParameterPipe);
            ClosePipe(ref m_ProbePipe);

        }

        /// <summary>
        /// A null pipe is ignored. Setting it to null makes the next OpenDatabase create and open a
        /// new pipe.
        /// </summary>
        private void ClosePipe(ref Pipe pipe)
        {
            if (pipe != null)
            {
                if (pipe.IsOpen)
                    pipe.Close();
                pipe = null;
            }
        }

        #endregion Close Connections

        /// <summary>
        /// Returns the hashtable that ReadSurvey filled.
        /// </summary>
        public Hashtable GetSurveyCriteriaTables()
        {
            return m_htSurveyDatasets;
        }

        public Hashtable GetSurveyReadingTables()
        {
            return m_htReadingDatasets;
        }

        public string DatabaseVersion
        {
            get { return m_strDatabaseVersion; }
        }

        /// <summary>
        /// Gage types other than 1 are returned unchanged, so -1 comes back when the version could
        /// not be read.
        /// </summary>
        public int DatabaseType
        {
            get
            {
                int iDgsType = m_iGageType;

                // Gage type 1 is reported as epoch4plus when a CScanData reading table exists, and
                // as epoch4 otherwise.
                if (m_iGageType == 1)
                {
                    // An empty table list triggers a schema load, which needs the Datalogger
                    // database open.
                    if (m_arRdgTables.Count == 0)
                        InitializeReadingTables(true);

                    if (m_arRdgTables.Contains("CScanData"))
                        iDgsType = (int)DeviceType.device_epoch4plus;
                    else
                        iDgsType = (int)DeviceType.device_epoch4;
                }
                return iDgsType;
            }
        }

        /// <summary>
        /// Serializes the survey, criteria, point and reading tables and each reading's child rows
        /// into a .bin file named after the survey, using data already loaded by ReadSurvey and
        /// ReadAllSurveyReadings.
        /// </summary>
        private void WriteBinaryData(string strSurvey)
        {
            InitializeReadingTables(false);
            // The file lies beside the running assembly; FileMode.Create replaces any file of the
            // same name.
            string strFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + strSurvey + ".bin";

            // Field types are looked up by column position in these schema records, so the
            // DataTable columns must be in the same order as the database columns.
            m_htTableSchema = new Hashtable();
            m_DataloggerDbase.LoadSchema();
            foreach (SqlCeTable table in m_DataloggerDbase.Tables)
            {
                table.LoadSchema();
                SqlCeSchemaRecord record = new SqlCeSchemaRecord(table);
                m_htTableSchema.Add(table.Name, record);
            }



            FileStream fs = new FileStream(strFile, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fs);
            // The "Readings" entry is the per-table map built by ReadAllSurveyReadings; without it
            // this cast gives null and the per-reading loop throws.
            Hashtable htDatasets = (Hashtable)m_htReadingDatasets["Readings"];
            DataSet dsSurvey = (DataSet)m_htSurveyDatasets["Survey"];
            DataTable dtSurvey = dsSurvey.Tables[0];

            // The header is two 50-character fields: the device type name and the database
            // version.
            writer.Write(GetBytes(DbType.String, 50, m_eDeviceType.ToString().PadRight(50)));
            // The version text is not padded here; GetBytes pads it to 50 characters through its
            // size argument.
            writer.Write(GetBytes(DbType.String, 50, m_htSurveyDatasets["DatabaseVersion"].ToString()));

            // NUMBER OF READING TABLES
            ArrayList arTables = (ArrayList)m_arRdgTables.Clone();
            // The count written excludes the three tables that the per-reading loop skips, so the
            // header names match the tables that follow.
            arTables.Remove("Calibration");
            arTables.Remove("Comment");
            arTables.Remove("ReadingEx");
            writer.Write(GetBytes(DbType.Int32, 4, arTables.Count));
            foreach (string strTable in arTables)
            {
                writer.Write(GetBytes(DbType.String, 50, strTable.PadRight(50)));
            }

            // WRITE SURVEY TABLE
            WriteBinaryTable(writer, dtSurvey);

            // CRITERIA TABLE
            DataSet dsCriteria = (DataSet)m_htSurveyDatasets["Criteria"];
            WriteBinaryTable(writer, dsCriteria.Tables[0]);

            // CUSTPM POINTS TABLE
            DataSet dsCustPoints = (DataSet)m_htSurveyDatasets["CustomPoints"];
            WriteBinaryTable(writer, dsCustPoints.Tables[0]);

            // ELEVATION POINTS TABLE
            DataSet dsElevPoints = (DataSet)m_htSurveyDatasets["ElevationPoints"];
            WriteBinaryTable(writer, dsElevPoints.Tables[0]);

            // READINGS TABLE
            DataSet dsKey = (DataSet)m_htSurveyDatasets["Reading"];
            DataTable dtKey = dsKey.Tables[0];
            WriteBinaryTable(writer, dtKey);

            foreach (DataRow drKey in dtKey.Rows)
            {
                // For each reading in key order, every remaining child table writes its rows for
                // that reading.
                int iKey = Convert.ToInt32(drKey["ReadingKey"].ToString());
                foreach(string strTable in m_arRdgTables)
                {
                    switch(strTable)
                    {
                        case "Calibration":
                        case "Comment":
                        case "ReadingEx":
                            continue;
                    }
                    SqlCeSchemaRecord record = (SqlCeSchemaRecord)m_htTableSchema[strTable];
                    // The byte buffers are sized from the schema and reused for every row of this
                    // table.
                    byte[][] btvals = new byte[record.sqlTypes.Length][];

                    // WRITE FIELDS
                    int iTotalSize = 0;
                    // The per-table map must hold every listed table; a missing one gives null and
                    // Select throws.
                    DataTable dt = (DataTable)htDatasets[strTable];
                    DataRow[] drs = dt.Select("ReadingKey = " + iKey.ToString());
                    // The name is not padded here; GetBytes pads it to 50 characters.
                    byte[] btTable = GetBytes(DbType.String, 50, strTable);
                    writer.Write(btTable);
                    // Each table record is a 50-character padded name, a row count, and for each
                    // row a byte total followed by the field bytes.
                    writer.Write(drs.Length);
                    foreach(DataRow dr in drs)
                    {

                        // iTotalSize is reset once per table, not per row, so with rows of 10 and
                        // 12 bytes the totals written are 10 and then 22.
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            SqlCeSchemaTypes type = record.sqlTypes[i];
                            btvals[i] = GetBytes(type.type, type.iSize, dr[i]);
                            if (btvals[i] != null)
                            {
                                iTotalSize += btvals[i].Length;
                            }
                        }

                        if (btvals != null)
                        {
                            // WRITE TOTAL BYTES IN TABLE
                            writer.Write(iTotalSize);

                            for (int i = 0; i < btvals.Length; i++)
                            {
                                writer.Write(btvals[i]);
                            }
                        }
                    }
                }
            }
            fs.Close();
        }

        private void WriteBinaryTable(BinaryWriter btWriter, DataTable dt)
        {
            // The schema record is found by the DataTable's name, so the name must equal a
            // database table such as Survey or Criteria.
            SqlCeSchemaRecord record = (SqlCeSchemaRecord)m_htTableSchema[dt.TableName];
            btWriter.Write(GetBytes(DbType.String, 50, dt.TableName));
            // After the name and the row count, each row's fields are written back to back, with
            // no per-row byte total.
            btWriter.Write(GetBytes(DbType.Int32, 4, dt.Rows.Count));

            // Write fields
            foreach (DataRow row in dt.Rows)
            {
                for (int i = 0; i < row.ItemArray.Length; i++)
                {
                    SqlCeSchemaTypes type = record.sqlTypes[i];
                    byte[] btVal = GetBytes(type.type, type.iSize, row[i]);
                    btWriter.Write(btVal);
                }
            }
        }

        /// <summary>
        /// Maps one value to bytes by its DbType. Int16, Int32 and Single turn an empty value such
        /// as DBNull into 0, while the other numeric types unbox directly and throw on DBNull.
        /// BitConverter writes in the machine's byte order.
        /// </summary>
        private byte[] GetBytes(DbType dbType, int iSize, object dr)
        {
            byte[] bt = null;
            switch (dbType)
            {
                case DbType.Binary:
                    // The value must already be a byte array; it is written as it is.
                    bt = (byte[])dr;
                    break;
                case DbType.Boolean:
                    bt = BitConverter.GetBytes((bool)dr);
                    break;
                case DbType.Byte:
                    // No bytes are produced here; the fallback below writes a single zero byte.
                    break;
                case DbType.Double:
                    bt = BitConverter.GetBytes((double)dr);
                    break;
                case DbType.Int16:
                    Int16 i16 = 0;
                    // DBNull.ToString() is empty, so null columns are written as 0.
                    if (dr.ToString() != "")
                    {
                        // Unboxing needs an exact Int16; a boxed int here throws
                        // InvalidCastException.
                        i16 = (Int16)dr;
                    }
                    bt = BitConverter.GetBytes(i16);
                    break;
                case DbType.Int32:
                    int iVal = 0;
                    if(dr.ToString() != "")
                    {
                        iVal = (int)dr;
                    }
                    bt = BitConverter.GetBytes(iVal);
                    break;
                case DbType.Int64:
                    bt = BitConverter.GetBytes((Int64)dr);
                    break;
                case DbType.Single:
                    Single fVal = 0.0f;
                    if (dr.ToString() != "")
                    {
                        fVal = (Single)dr;
                    }
                    bt = BitConverter.GetBytes(fVal);
                    break;
                case DbType.Object:
                    if (dr.ToString().Trim() != "")
                    {
                        // A non-empty Object value must be a byte array.
                        bt = (byte[])dr;
                    }
                    break;
                case DbType.String:
                    string str = dr.ToString();
                    // Padding only lengthens: "ABC" with size 50 becomes 50 characters and so 50
                    // bytes, and a longer string is written in full.
                    str = str.PadRight(iSize);
                    // The buffer size is 2 bytes per character plus 4 for the length, but
                    // StringToByteArray replaces it with 1 ASCII byte per character.
                    bt = new byte[str.Length * 2 + 4]; // NUMBER OF CHARACTERS x 2 BYTES x 4 BYTES LENGTH
                    StringToByteArray(str, ref bt, 0);
                    break;
                case DbType.UInt16:
                    bt = BitConverter.GetBytes((UInt16)dr);
                    break;
                case DbType.UInt32:
                    bt = BitConverter.GetBytes((UInt32)dr);
                    break;
                case DbType.UInt64:
                    bt = BitConverter.GetBytes((UInt64)dr);
                    break;
                case DbType.DateTime:
                    // Dates use the current culture's ToString, padded to 25 characters, so the
                    // bytes depend on the machine's date format.
                    str = dr.ToString();
                    str = str.PadRight(25);
                    StringToByteArray(str, ref bt, 0);
                    break;
            }
            // Types that produce no bytes (Byte, and empty Object) write a single 0 byte, so every
            // field takes at least one byte.
            if (bt == null)
                bt = new byte[1];
            return bt;
        }

        /// <summary>
        /// The whole array is replaced with ASCII bytes, and the offset is not used.
        /// </summary>
        protected internal void StringToByteArray(String theString, ref byte[] data, int offset)
        {
            // ASCII encoding replaces characters outside 0 to 127 with '?', so every character
            // becomes exactly one byte.
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            data = encoding.GetBytes(theString);
        }

        private void UpdateProgressBar(string strLabel, string strText, int iCount, int iMax)
        {
            // In explorer mode progress goes to the explorer delegate and strText is not passed
            // on; otherwise the own form is used.
            if (DelegateManager.UseExplorer)
            {
                DelegateManager.InvokeExplorer(strLabel, iCount, iMax);
            }
            else
            {
                // The pair -1, -1 is the signal to hide the form.
                if (iCount == -1 && iMax == -1)
                {
                    frm.Hide();
                }
                else
                {
                    frm.Text = strLabel;
                    frm.ProgressText = strText;
                    frm.Show();
                }
                // DoEvents lets the window repaint while long database work runs on this thread.
                Application.DoEvents();
            }
        }

        #region GageViewXT Methods

        /// <summary>
        /// This also sets the gage type, OEM type and RxData. For local copies an empty directory
        /// makes the gage type -1, and the device type is derived from DatabaseType.
        /// </summary>
        public string ReadDatabaseVersion()
        {
            m_iGageType = -1;
            // The open result is ignored; the null connection test below decides whether a read is
            // tried.
            OpenDataloggerConnection();
            // DatabaseInfo is the table holding the version and gage type; only its first row is
            // read.
            m_strtable = "DatabaseInfo";
            m_strSql = "SELECT * FROM DatabaseInfo";

            if (m_DataloggerConnection != null)
            {
                // A new adapter is bound to the connection; FillDataTable then sets its select
                // command again from the same text.
                m_DataloggerAdapter = new SqlCeDataAdapter(m_strSql, m_DataloggerConnection);
                DataTable dt = FillDataTable(m_strSql, DeviceDatabase.Datalogger);

                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        m_strDatabaseVersion = dt.Rows[0]["Version"].ToString();
                        // GageType must be numeric text; anything else throws out of this method.
                        m_iGageType = Convert.ToInt32(dt.Rows[0]["GageType"].ToString());

                        if (m_bLocalDatabase)
                        {
                            // GetDeviceDirectory also fills cSurvey and m_strDirInfo as a side
                            // effect of this check.
                            string strStorageFolder = this.GetDeviceDirectory();
                            m_iGageType = (strStorageFolder == "") ? -1 : m_iGageType;
                            // DatabaseType reads the gage type after the -1 adjustment, so a local
                            // file with no listed surveys gives -1 cast to DeviceType.
                            m_eDeviceType = (DeviceType)DatabaseType;
                        }
                    }
                }
                // The OEM type is read even when DatabaseInfo had no rows; ReadOEMType caches it,
                // so OEMInfo is queried only until a value is found.
                m_iOem = ReadOEMType();
                // RxData ends up holding the version, replacing the OEM text that ReadOEMType put
                // there.
                m_strRxData = m_strDatabaseVersion;
                CloseDatatloggerConnection();
            }
            else
            {
                // With no connection the version is cleared, which the constructors read as "no
                // version".
                m_strRxData = "";
                m_strDatabaseVersion = "";
            }
            return m_strDatabaseVersion;
        }

        #region OEM Support

        public int ReadOEMType()
        {
            if (m_iOem == -1)
            {
                switch (m_strDatabaseVersion)
                {
                    case "1.0.4.0":
                    case "1.0.4.1":
                    case "1.0.4.2":
                    case "1.0.4.3":
                    case "1.0.4.4":
                        m_iOem = 0;
                        break;
                    default:

                        m_strSql = "SELECT * FROM OEMInfo";
                        // This uses m_DataloggerConnection directly, so the caller must have it
                        // open. A failed fill returns null and leaves -1, so the next call queries
                        // again.
                        m_DataloggerAdapter = new SqlCeDataAdapter(m_strSql, m_DataloggerConnection);
                        DataTable dt = FillDataTable(m_DataloggerAdapter);
                        if (dt != null)
                        {
                            if (dt.Rows.Count > 0)
                            {
                                DataRow dr = dt.Rows[0];
                                string strType = dr["OEMType"].ToString();
                                // An empty OEMType value counts as 0.
                                m_iOem = (strType != "") ? Convert.ToInt32(strType) : 0;
                            }
                        }

                        break;
                }
            }
            // RxData receives the cached value even when no query ran.
            m_strRxData = m_iOem.ToString();
            return m_iOem;
        }

        #endregion OEM Support

        #region Read Criteria Tables

        public DataSet GetCriteriaTable(int iCriteriaKey)
        {
            DataSet ds = null;
            try
            {
                // FillDataSet throws on failure, and the catch turns that into
                // ERROR_READING_CRITERIA_TABLE and a null result.
                m_strSql = string.Format("SELECT * FROM Criteria WHERE CriteriaKey = {0}", iCriteriaKey);
                ds = FillDataSet(m_strSql, DeviceDatabase.Datalogger);
            }
            catch (Exception e)
            {
                m_ceError = CEAdapterError.ERROR_READING_CRITERIA_TABLE;
                m_strError = e.Message;
            }
            return ds;
        }

        public DataSet GetCustomPointsDataset(int iCriteriaKey)
        {
            return GetPointsDataset("CustomPoints", iCriteriaKey);
        }

        public DataSet GetElevationPointsDataset(int iCriteriaKey)
        {
            return GetPointsDataset("ElevationPoints", iCriteriaKey);
        }

        public ArrayList GetCustomPoints(int iCriteriaKey)
        {
            return GetPoints("CustomPoints", iCriteriaKey);
        }

        public ArrayList GetElevationPoints(int iCriteriaKey)
        {
            return GetPoints("ElevationPoints", iCriteriaKey);
        }

        private DataSet GetPointsDataset(string strTable, int iCriteriaKey)
        {
            // The table name is inserted as it is, so only the fixed names CustomPoints and
            // ElevationPoints are passed here.
            m_strSql = string.Format("SELECT * FROM {0} WHERE CriteriaKey = {1}", strTable, iCriteriaKey);
            return FillDataSet(m_strSql, DeviceDatabase.Datalogger);
        }

        private ArrayList GetPoints(string table, int cKey)
        {
            ArrayList arPoints = new ArrayList();

            DataSet ds = GetPointsDataset(table, cKey);
            // The value column is the table name without its trailing "s", so "CustomPoints" reads
            // the "CustomPoint" column.
            string strColumn = table.Substring(0, table.Length - 1);
            if (ds != null)
            {
                DataTable dt = ds.Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    // Point values are returned as strings, in the order the query returns them.
                    arPoints.Add(row[strColumn].ToString());
                }
            }

            return arPoints;
        }

        #endregion Read Criteria Tables

        #region Write Criteria Tables

        private bool DeleteElevationPoints(int iCriteriaKey)
        {
            return DeletePoints(iCriteriaKey, "ElevationPoints");
        }

        private int UpdateElevationPointsTable(int iCriteriaKey, DataTable dtElevations)
        {
            return UpdatePoints(iCriteriaKey, "ElevationPoints", dtElevations);
        }

        private int WriteElevationPointsTable(int iCriteriaKey, DataTable dataTable)
        {
            return WritePoints(iCriteriaKey, "ElevationPoints", dataTable);
        }

        private bool DeleteCustomPoints(int iCriteriaKey)
        {
            return DeletePoints(iCriteriaKey, "CustomPoints");
        }

        private int UpdateCustomPointsTable(int iCriteriaKey, DataTable dataTable)
        {
            return UpdatePoints(iCriteriaKey, "CustomPoints", dataTable);
        }

        private int WriteCustomPointsTable(int iCriteriaKey, DataTable dataTable)
        {
            return WritePoints(iCriteriaKey, "CustomPoints", dataTable);
        }

        /// <summary>
        /// Inserts one point row per DataTable row under the given criteria key and returns how
        /// many were inserted. An exception stops the remaining rows, and the count covers only
        /// those already written.
        /// </summary>
        private int WritePoints(int iCriteriaKey, string strTable, DataTable dataTable)
        {
            int iRows = 0;

            try
            {
                m_strtable = strTable;
                // The value column is found by turning "Points" into "Point", which has the same
                // effect as the Substring in GetPoints.
                string strCol = strTable.Replace("Points", "Point");

                StringBuilder strData = new StringBuilder();
                // Parameters are matched to the ? marks by position, so the Add calls below must
                // stay in column order.
                strData.Append("INSERT INTO " + strTable + "(" + strCol + ", CriteriaKey) VALUES (?, ?)");
                
                SqlCeCommand cmd = new SqlCeCommand(strData.ToString(),m_DataloggerConnection);
                cmd.Prepare();
                // Point values are sent as NVarChar with a size of 20.
                cmd.Parameters.Add("@" + strCol, SqlDbType.NVarChar, 20, strCol);
                cmd.Parameters.Add("@CriteriaKey", SqlDbType.Int, 4, "CriteriaKey");
                m_DataloggerAdapter.InsertCommand = cmd;

                DataColumnCollection table_cols = dataTable.Columns;
                // The DataTable must have a column named like strCol, such as CustomPoint; the
                // file's own CriteriaKey is ignored in favour of iCriteriaKey.
                foreach (DataRow row in dataTable.Rows)
                {
                    m_DataloggerAdapter.InsertCommand.Parameters["@" + strCol].Value = row[strCol];
                    m_DataloggerAdapter.InsertCommand.Parameters["@CriteriaKey"].Value = iCriteriaKey;
                    iRows += m_DataloggerAdapter.InsertCommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // Elevation point failures are also reported as ERROR_WRITING_CUSTOMPOINTS.
                m_ceError = CEAdapterError.ERROR_WRITING_CUSTOMPOINTS;
                m_strError = e.Message;
            }

            return iRows;
        }

        /// <summary>
        /// Inserts one Criteria row for a new survey and returns the new CriteriaKey, or -1 on
        /// failure.
        /// </summary>
        private int WriteCriteriaTable(int iSurveyKey, DataTable dataTable)
        {
            int iRows = -1;
            int iKey = -1;
            // Only the first row is used. An empty table throws here, outside the try, and the
            // exception reaches WriteSurveyFile's catch.
            DataRow dr = dataTable.Rows[0];
            DataColumnCollection table_cols = dataTable.Columns;

            // INSERT CRITERIA TABLE
            try
            {
                m_strtable = "Criteria";

                StringBuilder strData = new StringBuilder();
                strData.Append("INSERT INTO Criteria (SurveyKey, CriteriaTypeKey, ");
                strData.Append("Prefix, StartColumnID, EndColumnID, StartRowID, EndRowID, ");
                strData.Append("StartPointID, EndPointID, StartTubeID, EndTubeID, ");
                strData.Append("CustomPointCount, ElevationCount, FirstIncrementBy, ");
                strData.Append("SecondIncrementBy, PatternType, IncrementStep) ");
                // Seventeen columns and seventeen ? marks; a column added to the list needs both a
                // mark and a parameter in the same position.
                strData.Append("VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)");

                SqlCeCommand cmd = new SqlCeCommand(strData.ToString(), m_DataloggerConnection);
                cmd.Prepare();

                cmd.Parameters.Add("@SurveyKey", SqlDbType.Int, 4, "SurveyKey");
                cmd.Parameters.Add("@CriteriaTypeKey", SqlDbType.SmallInt, 2, "CriteriaTypeKey");
                cmd.Parameters.Add("@Prefix", SqlDbType.NVarChar, 20, "Prefix");
                cmd.Parameters.Add("@StartColumnID", SqlDbType.NVarChar, 20, "StartColumnID");
                cmd.Parameters.Add("@EndColumnID", SqlDbType.NVarChar, 20, "EndColumnID");
                cmd.Parameters.Add("@StartRowID", SqlDbType.NVarChar, 20, "StartRowID");
                cmd.Parameters.Add("@EndRowID", SqlDbType.NVarChar, 20, "EndRowID");
                cmd.Parameters.Add("@StartPointID", SqlDbType.NVarChar, 20, "StartPointID");
                cmd.Parameters.Add("@EndPointID", SqlDbType.NVarChar, 20, "EndPointID");
                cmd.Parameters.Add("@StartTubeID", SqlDbType.NVarChar, 20, "StartTubeID");
                cmd.Parameters.Add("@EndTubeID", SqlDbType.NVarChar, 20, "EndTubeID");
                cmd.Parameters.Add("@CustomPointCount", SqlDbType.SmallInt, 2, "CustomPointCount");
                cmd.Parameters.Add("@ElevationCount", SqlDbType.SmallInt, 2, "ElevationCount");
                cmd.Parameters.Add("@FirstIncrementBy", SqlDbType.SmallInt, 2, "FirstIncrementBy");
                cmd.Parameters.Add("@SecondIncrementBy", SqlDbType.SmallInt, 2, "SecondIncrementBy");
                cmd.Parameters.Add("@PatternType", SqlDbType.SmallInt, 2, "PatternType");
                cmd.Parameters.Add("@IncrementStep", SqlDbType.SmallInt, 2, "IncrementStep");
                m_DataloggerAdapter.InsertCommand = cmd;

                foreach (DataColumn col in table_cols)
                {
                    string strCol = col.ColumnName;
                    // Key columns are skipped; every other column in the table must have a
                    // matching @ parameter, otherwise the indexer throws and the insert fails.
                    if ((strCol != "SurveyKey") && (strCol != "CriteriaKey") && (strCol != "SurveyCriteriaKey"))
                    {
                        m_DataloggerAdapter.InsertCommand.Parameters["@" + strCol].Value = dr[strCol];
                    }
                }

                // The new SurveyKey is set after the loop, so it is the value used even though the
                // file's key column was skipped.
                m_DataloggerAdapter.InsertCommand.Parameters["@SurveyKey"].Value = iSurveyKey;
                iRows = m_DataloggerAdapter.InsertCommand.ExecuteNonQuery();
                
                // GET CRITERIA KEY
                m_DataloggerAdapter.SelectCommand = new SqlCeCommand("SELECT @@IDENTITY from Criteria", m_DataloggerConnection);
                // @@IDENTITY returns the identity produced by the last insert on this connection,
                // which is the new CriteriaKey; the point and reading rows are keyed to it.
                object obj = m_DataloggerAdapter.SelectCommand.ExecuteScalar();
                if (obj != null)
                {
                    iKey = int.Parse(obj.ToString());
                }
            }
            catch (Exception e)
            {
                m_ceError = CEAdapterError.ERROR_WRITING_CRITERIA_TABLE;
                m_strError = e.Message;
            }
            return iKey;
        }

        private int UpdateCriteriaTable(int iSurveyKey, DataTable dataTable)
        {
            // The update targets the survey's first criteria row; if there is none, the key is -1
            // and the UPDATE changes no rows.
            int iKey = GetCriteriaKey(iSurveyKey);
            
            try
            {
                // INSERT CRITERIA
                DataRow dr = dataTable.Rows[0];
                // There is no try around the row access above; an empty table throws
                // IndexOutOfRangeException past the SqlCeException catch below to
                // OverWriteSurveyFile.
                DataColumnCollection table_cols = dataTable.Columns;

                StringBuilder strData = new StringBuilder();
                SqlCeCommand cmd = new SqlCeCommand();

                strData.Append("UPDATE Criteria SET ");
                strData.Append("CriteriaTypeKey=?, ");
                strData.Append("Prefix=?, ");
                strData.Append("StartColumnID=?, ");
                strData.Append("EndColumnID=?, ");
                strData.Append("StartRowID=?, ");
                strData.Append("EndRowID=?, ");
                strData.Append("StartPointID=?, ");
                strData.Append("EndPointID=?, ");
                strData.Append("StartTubeID=?, ");
                strData.Append("EndTubeID=?, ");
                strData.Append("CustomPointCount=?, ");
                strData.Append("ElevationCount=?, ");
                strData.Append("FirstIncrementBy=?, ");
                strData.Append("SecondIncrementBy=?, ");
                strData.Append("PatternType=?, ");
                strData.Append("IncrementStep=? ");
                strData.Append("WHERE CriteriaKey =?");

                cmd = new SqlCeCommand(strData.ToString(), m_DataloggerConnection);
                cmd.Prepare();

                cmd.Parameters.Add("@CriteriaTypeKey", SqlDbType.SmallInt, 2, "CriteriaTypeKey");
                cmd.Parameters.Add("@Prefix", SqlDbType.NVarChar, 20, "Prefix");
                cmd.Parameters.Add("@StartColumnID", SqlDbType.NVarChar, 20, "StartColumnID");
                cmd.Parameters.Add("@EndColumnID", SqlDbType.NVarChar, 20, "EndColumnID");
                cmd.Parameters.Add("@StartRowID", SqlDbType.NVarChar, 20, "StartRowID");
                cmd.Parameters.Add("@EndRowID", SqlDbType.NVarChar, 20, "EndRowID");
                cmd.Parameters.Add("@StartPointID", SqlDbType.NVarChar, 20, "StartPointID");
                cmd.Parameters.Add("@EndPointID", SqlDbType.NVarChar, 20, "EndPointID");
                cmd.Parameters.Add("@StartTubeID", SqlDbType.NVarChar, 20, "StartTubeID");
                cmd.Parameters.Add("@EndTubeID", SqlDbType.NVarChar, 20, "EndTubeID");
                cmd.Parameters.Add("@CustomPointCount", SqlDbType.SmallInt, 2, "CustomPointCount");
                cmd.Parameters.Add("@ElevationCount", SqlDbType.SmallInt, 2, "ElevationCount");
                cmd.Parameters.Add("@FirstIncrementBy", SqlDbType.SmallInt, 2, "FirstIncrementBy");
                cmd.Parameters.Add("@SecondIncrementBy", SqlDbType.SmallInt, 2, "SecondIncrementBy");
                cmd.Parameters.Add("@PatternType", SqlDbType.SmallInt, 2, "PatternType");
                cmd.Parameters.Add("@IncrementStep", SqlDbType.SmallInt, 2, "IncrementStep");
                cmd.Parameters.Add("@CriteriaKey", SqlDbType.Int, 4, "CriteriaKey");
                m_DataloggerAdapter.UpdateCommand = cmd;

                // Each column is copied by name, unlike the insert's loop over columns, so extra
                // columns in the file are ignored and a missing one throws.
                m_DataloggerAdapter.UpdateCommand.Parameters["@CriteriaTypeKey"].Value = dr["CriteriaTypeKey"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@Prefix"].Value = dr["Prefix"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@StartColumnID"].Value = dr["StartColumnID"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@EndColumnID"].Value = dr["EndColumnID"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@StartRowID"].Value = dr["StartRowID"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@EndRowID"].Value = dr["EndRowID"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@StartPointID"].Value = dr["StartPointID"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@EndPointID"].Value = dr["EndPointID"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@StartTubeID"].Value = dr["StartTubeID"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@EndTubeID"].Value = dr["EndTubeID"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@CustomPointCount"].Value = dr["CustomPointCount"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@ElevationCount"].Value = dr["ElevationCount"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@FirstIncrementBy"].Value = dr["FirstIncrementBy"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@SecondIncrementBy"].Value = dr["SecondIncrementBy"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@PatternType"].Value = dr["PatternType"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@IncrementStep"].Value = dr["IncrementStep"];
                m_DataloggerAdapter.UpdateCommand.Parameters["@CriteriaKey"].Value = iKey;
                m_DataloggerAdapter.UpdateCommand.ExecuteNonQuery();
            }
            catch (SqlCeException e)
            {
                m_ceError = CEAdapterError.ERROR_WRITING_CRITERIA_TABLE;
                m_strError = e.Message;
            }
            // The key found before the update is returned even when the update threw, so the
            // caller can still go on to the points.
            return iKey;
        }

        private bool DeletePoints(int iCriteriaKey, string strTable)
        {
            // iRows stays -1 only when an exception occurs; deleting zero rows still counts as
            // success.
            int iRows = -1;
            try
            {
                m_strtable = strTable;               
                // The key is an int, so only digits are added to the SQL text.
                string strSql = "DELETE FROM " + strTable + " WHERE CriteriaKey = " + iCriteriaKey.ToString();
                m_DataloggerAdapter.DeleteCommand = new SqlCeCommand(strSql, m_DataloggerConnection);
                iRows = m_DataloggerAdapter.DeleteCommand.ExecuteNonQuery();
            }
            catch { }
            return iRows > -1 ? true : false;
        }

        private int UpdatePoints(int iCriteriaKey, string p, DataTable dtPoints)
        {
            // Update is done as delete-all followed by re-insert, so the row order follows
            // dtPoints and the result is the number of rows inserted.
            DeletePoints(iCriteriaKey, p);
            return WritePoints(iCriteriaKey, p, dtPoints);
        }

        #endregion Write Criteria Tables

        #region DGS Probe Library

        private Hashtable GetDGSProbeLibrary()
        {
            return m_htProbeLibrary;
        }

        private ArrayList GetProbeNames()
        {
            return GetProbeNames(-1);
        }

        /// <summary>
        /// Each call opens and closes the Probe database. Names are upper-cased and trimmed, so
        /// comparisons against this list ignore case and padding.
        /// </summary>
        private ArrayList GetProbeNames(int iProbeKey)
        {
            OpenProbeConnection();

            ArrayList arPName = new ArrayList();
            // Keys of -1 or less list every probe name.
            if (iProbeKey > -1)
                m_strSql = string.Format("SELECT Probe.Name FROM Probe WHERE ProbeKey = {0}", iProbeKey);
            else
                m_strSql = "SELECT Probe.Name FROM Probe";

            m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
            // m_strtable is not set here, so the table takes whatever name was set last; only its
            // Name column is read.
            DataTable dt = FillDataTable(m_ProbeAdapter);

            foreach (DataRow dr in dt.Rows)
            {
                arPName.Add(dr["Name"].ToString().ToUpper().Trim());
            }

            CloseProbeConnection();

            return arPName;
        }

        private bool ProbeNameExists(string strProbeName)
        {
            bool bReturn = false;
            // The probe connection is opened and closed within this call, so any probe connection
            // the caller had open is closed afterwards.
            if (OpenProbeConnection())
            {
                // A new adapter replaces the one the open created; its select command is set just
                // below.
                m_ProbeAdapter = new SqlCeDataAdapter();
                m_strtable = "Probe";
                // The name is trimmed and quote-escaped; whether case matters depends on the
                // database's comparison rules.
                m_strSql = string.Format("SELECT * FROM Probe WHERE Name = '{0}'", EscapeSqlLiteral(strProbeName.Trim()));
                m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
                DataTable dt = FillDataTable(m_ProbeAdapter);
                // A failed fill returns null, and the Rows access then throws to the caller.
                bReturn = dt.Rows.Count > 0;
                CloseProbeConnection();
            }
            return bReturn;
        }

        private int GetProbeKey(string strProbeName)
        {
            // -1 means the name was not found or the query threw; any exception is swallowed.
            int iProbeKey = -1;
            OpenProbeConnection();
            try
            {
                m_strSql = string.Format("SELECT * FROM Probe WHERE Name = '{0}'", EscapeSqlLiteral(strProbeName.Trim()));
                m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
                DataTable dt = this.FillDataTable(m_ProbeAdapter);
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    // If several probes share the name, the first row returned wins.
                    iProbeKey = Convert.ToInt32(dr["ProbeKey"].ToString());
                }
            }
            catch { }
            CloseProbeConnection();
            return iProbeKey;
        }

        private DataTable GetProbeTable(int iProbeKey)
        {
            OpenProbeConnection();
            m_strtable = "ProbeSingleParameters";
            // The inner joins need both a ProbeSingleParameters row and a known ProbeType,
            // otherwise no rows come back.
            m_strSql = "SELECT Probe.Name, Probe.ProbeTypeKey, ProbeType.Description, ProbeSingleParameters.* ";
            m_strSql += "FROM Probe INNER JOIN ProbeSingleParameters ON Probe.ProbeKey = ProbeSingleParameters.ProbeKey ";
            m_strSql += "INNER JOIN ProbeType ON Probe.ProbeTypeKey = ProbeType.ProbeTypeKey ";
            m_strSql += "WHERE (Probe.ProbeKey = " + iProbeKey.ToString() + ")";
            m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
            DataTable dt = this.FillDataTable(m_ProbeAdapter);
            CloseProbeConnection();
            return dt;
        }

        private DataTable GetCustomProbeTable()
        {
            OpenProbeConnection();

            m_strtable = "ProbeSingleParameters";

            m_strSql = "SELECT  Probe.Name, Probe.ProbeTypeKey, ProbeType.Description, ProbeSingleParameters.* ";
            m_strSql += "FROM Probe INNER JOIN ProbeSingleParameters ON Probe.ProbeKey = ProbeSingleParameters.ProbeKey ";
            // Probe type keys 3 and 4 are the same types that SetDGSCustomProbeSqlCheck looks for
            // in readings.
            m_strSql += "WHERE (Probe.ProbeTypeKey = 3) OR (Probe.ProbeTypeKey = 4) ";

            m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
            DataTable dt = this.FillDataTable(m_ProbeAdapter);
            CloseProbeConnection();
            return dt;
        }

        private void ReadDGSProbeLibrary()
        {
            // The library is rebuilt from scratch on each read; a failed open leaves the previous
            // library in place.
            if (OpenProbeConnection())
            {
                m_ProbeAdapter = new SqlCeDataAdapter();
                m_htProbeLibrary = new Hashtable();
                foreach (string strKeyN in m_arDgsProbeLibrary)
                {
                    // Each table is named after its key, so a caller can tell the tables apart by
                    // name as well as by key.
                    m_strtable = strKeyN;
                    switch (strKeyN)
                    {
                        case "ProbeDualParameters":
                            m_strSql = "SELECT * FROM  ProbeDualParameters";
                            break;
                        case "ProbeSingleParametersStraight":
                            // Probes with a negative angle fall into neither the straight nor the
                            // angle table.
                            m_strSql = "SELECT * FROM ProbeSingleParameters WHERE Angle = 0";
                            break;
                        case "ProbeSingleParametersAngle":
                            m_strSql = "SELECT * FROM  ProbeSingleParameters WHERE Angle > 0";
                            break;
                        default:
                            m_strSql = "SELECT * FROM " + strKeyN;
                            break;
                    }

                    m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
                    DataTable dt = this.FillDataTable(m_ProbeAdapter);
                    // A failed fill stores null under that key, since FillDataTable returns null
                    // rather than throwing.
                    m_htProbeLibrary.Add(strKeyN, dt);
                }
                CloseProbeConnection();
            }
        }

        private void ReadDGSProbeLibrary(string strProbeName)
        {
            // This overload stores DataRows, not DataTables, under the keys ProbeInfo,
            // ProbeSingleParameters and ProbeDualParameters.
            m_strtable = "Probe";
            // GetProbeKey opens and closes the Probe database itself, so the open below starts a
            // fresh connection.
            int iKey = GetProbeKey(strProbeName);
            // Keys found by name start above 0, so -1 (not found) skips loading, and the previous
            // library contents stay in place.
            if (iKey > 0)
            {
                if (OpenProbeConnection())
                {
                    m_htProbeLibrary = new Hashtable();
                    m_strtable = "Probe";

                    m_strSql = "SELECT * FROM Probe WHERE ProbeKey = " + iKey.ToString();
                    m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
                    DataTable dtKey = this.FillDataTable(m_ProbeAdapter);
                    if (dtKey.Rows.Count > 0)
                    {
                        // Single and dual parameter entries are always added, as null when absent,
                        // so that callers can index them without a ContainsKey check.
                        m_htProbeLibrary.Add("ProbeInfo", dtKey.Rows[0]);
                        m_strtable = "ProbeSingleParameters";
                        m_strSql = string.Format("SELECT * FROM ProbeSingleParameters WHERE ProbeKey = {0}", iKey);
                        m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
                        DataTable dtSingles = this.FillDataTable(m_ProbeAdapter);
                        if (dtSingles.Rows.Count > 0)
                            m_htProbeLibrary.Add("ProbeSingleParameters", dtSingles.Rows[0]);
                        else
                            m_htProbeLibrary.Add("ProbeSingleParameters", null);

                        m_strtable = "ProbeDualParameters";
                        m_strSql = string.Format("SELECT * FROM  ProbeDualParameters WHERE ProbeKey = {0}", iKey);
                        m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
                        DataTable dtDual = this.FillDataTable(m_ProbeAdapter);
                        if (dtDual.Rows.Count > 0)
                            m_htProbeLibrary.Add("ProbeDualParameters", dtDual.Rows[0]);
                        else
                            m_htProbeLibrary.Add("ProbeDualParameters", null);
                    }
                    CloseProbeConnection();
                }
            }
        }
        /// <summary>
        /// Inserts a Probe row and its ProbeSingleParameters row from one combined DataRow and
        /// returns the new ProbeKey. On failure it returns -1, and a Probe row inserted before the
        /// failure stays.
        /// </summary>
        private int WriteDGSCustomProbe(DataRow drProbe)
        {
            int iKey = -1;
            try
            {
                // The name is trimmed before both the insert and the key lookup, so they use the
                // same text.
                string strProbeName = drProbe["Name"].ToString().Trim();

                // The open result is not checked; if it failed, the adapter is null and the
                // exception below leads to -1.
                OpenProbeConnection();

                StringBuilder strData = new StringBuilder();
                strData.Append("INSERT INTO Probe (Name, ProbeTypeKey) VALUES (?, ?)");
                SqlCeCommand cmd = new SqlCeCommand(strData.ToString(), m_ProbeConnection);
                cmd.Prepare();
                cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 60, "Name");
                cmd.Parameters.Add("@ProbeTypeKey", SqlDbType.SmallInt, 2, "ProbeTypeKey");
                m_ProbeAdapter.InsertCommand = cmd;
                m_ProbeAdapter.InsertCommand.Parameters["@Name"].Value = strProbeName;
                m_ProbeAdapter.InsertCommand.Parameters["@ProbeTypeKey"].Value = drProbe["ProbeTypeKey"];
                int iRows = m_ProbeAdapter.InsertCommand.ExecuteNonQuery();

                // The new key is found by name, so if the name already existed the first matching
                // row is used.
                m_strSql = "SELECT * FROM Probe WHERE Name = '" + EscapeSqlLiteral(strProbeName) + "'";
                m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
                DataTable dt = this.FillDataTable(m_ProbeAdapter);
                iKey = Convert.ToInt32(dt.Rows[0]["ProbeKey"].ToString());

                m_strtable = "ProbeSingleParameters";

                StringBuilder strData1 = new StringBuilder();
                strData1.Append("INSERT INTO ProbeSingleParameters (ProbeKey, Shape, Diameter, ");
                strData1.Append(" SideA, SideB, Angle, WedgeVelocity, DelayLineVelocity, Frequency) ");
                strData1.Append(" VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)");
                SqlCeCommand cmd1 = new SqlCeCommand(strData1.ToString(), m_ProbeConnection);
                cmd1.Prepare();

                cmd1.Parameters.Add("@ProbeKey", SqlDbType.Int, 4, "ProbeKey");
                cmd1.Parameters.Add("@Shape", SqlDbType.SmallInt, 2, "Shape");
                cmd1.Parameters.Add("@Diameter", SqlDbType.Real, 4, "Diameter");
                cmd1.Parameters.Add("@SideA", SqlDbType.Real, 4, "SideA");
                cmd1.Parameters.Add("@SideB", SqlDbType.Real, 4, "SideB");
                cmd1.Parameters.Add("@Angle", SqlDbType.Real, 4, "Angle");
                cmd1.Parameters.Add("@WedgeVelocity", SqlDbType.Real, 4, "WedgeVelocity");
                cmd1.Parameters.Add("@DelayLineVelocity", SqlDbType.Real, 4, "DelayLineVelocity");
                cmd1.Parameters.Add("@Frequency", SqlDbType.Real, 4, "Frequency");
                m_ProbeAdapter.InsertCommand = cmd1;
                m_ProbeAdapter.InsertCommand.Parameters["@ProbeKey"].Value = iKey;
                // Values go through ToString and back into numbers; this works within one culture
                // and throws FormatException on empty cells.
                m_ProbeAdapter.InsertCommand.Parameters["@Shape"].Value = Convert.ToInt16(drProbe["Shape"].ToString());
                m_ProbeAdapter.InsertCommand.Parameters["@Diameter"].Value = Convert.ToSingle(drProbe["Diameter"].ToString());
                m_ProbeAdapter.InsertCommand.Parameters["@SideA"].Value = Convert.ToSingle(drProbe["SideA"].ToString());
                m_ProbeAdapter.InsertCommand.Parameters["@SideB"].Value = Convert.ToSingle(drProbe["SideB"].ToString());
                m_ProbeAdapter.InsertCommand.Parameters["@Angle"].Value = Convert.ToSingle(drProbe["Angle"].ToString());
                m_ProbeAdapter.InsertCommand.Parameters["@WedgeVelocity"].Value = Convert.ToSingle(drProbe["WedgeVelocity"].ToString());
                m_ProbeAdapter.InsertCommand.Parameters["@DelayLineVelocity"].Value = Convert.ToSingle(drProbe["DelayLineVelocity"].ToString());
                m_ProbeAdapter.InsertCommand.Parameters["@Frequency"].Value = Convert.ToSingle(drProbe["Frequency"].ToString());
                int iRows2 = m_ProbeAdapter.InsertCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                iKey = -1;
                m_strError = e.Message;
                m_ceError = CEAdapterError.ERROR_WRITING_CUSTOM_PROBE;
            }
            // The close runs on both success and failure, because the catch does not return.
            CloseProbeConnection();
            return iKey;
        }

        /// <summary>
        /// Returns false when the name exists and overwriting is not allowed. Any exception is
        /// swallowed and also returns false.
        /// </summary>
        private bool WriteDGSProbe(Hashtable htUploadFile)
        {
            bool bSuccess = false;
            bool bAllowOverwrite = false;
            // The upload must hold Probe and ProbeSingleParameters DataRows. These reads lie
            // outside the try, so a missing entry throws to Send's caller.
            DataRow drProbe = (DataRow)htUploadFile["Probe"];
            DataRow drProbeSingle = (DataRow)htUploadFile["ProbeSingleParameters"];

            string strProbeName = drProbe["Name"].ToString();
            string strOldProbeName = drProbe["Name"].ToString();
            // AllowOverwrite must be a boxed bool; OldName is optional and defaults to the probe's
            // own name.
            if (htUploadFile.ContainsKey("AllowOverwrite")) bAllowOverwrite = (bool)htUploadFile["AllowOverwrite"];
            if (htUploadFile.ContainsKey("OldName")) strOldProbeName = htUploadFile["OldName"].ToString();

            try
            {
                m_strtable = "Probe";

                // Both the key lookup and the existence check use the old name, so a rename
                // updates the probe that already has that name.
                int iKey = GetProbeKey(strOldProbeName);
                // A probe is inserted when no probe has the old name, and updated in place when
                // one does and overwriting is allowed.
                if (!ProbeNameExists(strOldProbeName))
                {
                    // The existence check above closed the probe connection, so it is opened again
                    // before the insert.
                    OpenProbeConnection();

                    StringBuilder strData = new StringBuilder();
                    strData.Append("INSERT INTO Probe (Name, ProbeTypeKey) VALUES (?, ?)");
                    SqlCeCommand cmd = new SqlCeCommand(strData.ToString(), m_ProbeConnection);
                    cmd.Prepare();
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 60, "Name");
                    cmd.Parameters.Add("@ProbeTypeKey", SqlDbType.SmallInt, 2, "ProbeTypeKey");
                    m_ProbeAdapter.InsertCommand = cmd;
                    m_ProbeAdapter.InsertCommand.Parameters["@Name"].Value = drProbe["Name"].ToString();
                    m_ProbeAdapter.InsertCommand.Parameters["@ProbeTypeKey"].Value = drProbe["ProbeTypeKey"];
                    int iRows = m_ProbeAdapter.InsertCommand.ExecuteNonQuery();

                    // The key lookup uses strOldProbeName, which equals the new name unless an
                    // OldName entry was supplied.
                    m_strSql = "SELECT * FROM Probe WHERE Name = '" + EscapeSqlLiteral(strOldProbeName.Trim()) + "'";
                    m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
                    DataTable dt = FillDataTable(m_ProbeAdapter);
                    int iProbeKey = Convert.ToInt32(dt.Rows[0]["ProbeKey"].ToString());

                    m_strtable = "ProbeSingleParameters";

                    StringBuilder strData1 = new StringBuilder();
                    strData1.Append("INSERT INTO ProbeSingleParameters (ProbeKey, Shape, Diameter, ");
                    strData1.Append(" SideA, SideB, Angle, WedgeVelocity, DelayLineVelocity, Frequency) ");
                    strData1.Append(" VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)");
                    SqlCeCommand cmd1 = new SqlCeCommand(strData1.ToString(), m_ProbeConnection);
                    cmd1.Prepare();
                    cmd1.Parameters.Add("@ProbeKey", SqlDbType.Int, 4, "ProbeKey");
                    cmd1.Parameters.Add("@Shape", SqlDbType.SmallInt, 2, "Shape");
                    cmd1.Parameters.Add("@Diameter", SqlDbType.Real, 4, "Diameter");
                    cmd1.Parameters.Add("@SideA", SqlDbType.Real, 4, "SideA");
                    cmd1.Parameters.Add("@SideB", SqlDbType.Real, 4, "SideB");
                    cmd1.Parameters.Add("@Angle", SqlDbType.Real, 4, "Angle");
                    cmd1.Parameters.Add("@WedgeVelocity", SqlDbType.Real, 4, "WedgeVelocity");
                    cmd1.Parameters.Add("@DelayLineVelocity", SqlDbType.Real, 4, "DelayLineVelocity");
                    cmd1.Parameters.Add("@Frequency", SqlDbType.Real, 4, "Frequency");
                    m_ProbeAdapter.InsertCommand = cmd1;
                    m_ProbeAdapter.InsertCommand.Parameters["@ProbeKey"].Value = iProbeKey;
                    m_ProbeAdapter.InsertCommand.Parameters["@Shape"].Value = Convert.ToInt16(drProbeSingle["Shape"].ToString());
                    m_ProbeAdapter.InsertCommand.Parameters["@Diameter"].Value = Convert.ToSingle(drProbeSingle["Diameter"].ToString());
                    m_ProbeAdapter.InsertCommand.Parameters["@SideA"].Value = Convert.ToSingle(drProbeSingle["SideA"].ToString());
                    m_ProbeAdapter.InsertCommand.Parameters["@SideB"].Value = Convert.ToSingle(drProbeSingle["SideB"].ToString());
                    m_ProbeAdapter.InsertCommand.Parameters["@Angle"].Value = Convert.ToSingle(drProbeSingle["Angle"].ToString());
                    m_ProbeAdapter.InsertCommand.Parameters["@WedgeVelocity"].Value = Convert.ToSingle(drProbeSingle["WedgeVelocity"].ToString());
                    m_ProbeAdapter.InsertCommand.Parameters["@DelayLineVelocity"].Value = Convert.ToSingle(drProbeSingle["DelayLineVelocity"].ToString());
                    m_ProbeAdapter.InsertCommand.Parameters["@Frequency"].Value = Convert.ToSingle(drProbeSingle["Frequency"].ToString());
                    int iRows2 = m_ProbeAdapter.InsertCommand.ExecuteNonQuery();

                    // Success depends only on the parameter row insert affecting a row.
                    bSuccess = iRows2 > 0;
                }
                else
                {
                    if (bAllowOverwrite)
                    {
                        OpenProbeConnection();
                        // Update Probe Table
                        StringBuilder strData = new StringBuilder();
                        // Renaming is done by key: the probe found under the old name receives the
                        // new name.
                        strData.Append("UPDATE Probe SET Name=? WHERE ProbeKey=?");
                        SqlCeCommand cmd = new SqlCeCommand(strData.ToString(), m_ProbeConnection);
                        cmd.Prepare();
                        cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 60, "Name");
                        cmd.Parameters.Add("@ProbeKey", SqlDbType.Int, 4, "ProbeKey");
                        m_ProbeAdapter.UpdateCommand = cmd;
                        m_ProbeAdapter.UpdateCommand.Parameters["@Name"].Value = strProbeName;
                        m_ProbeAdapter.UpdateCommand.Parameters["@ProbeKey"].Value = iKey;
                        int iRows = m_ProbeAdapter.UpdateCommand.ExecuteNonQuery();

                        m_strSql = "SELECT * FROM Probe WHERE Name = '" + EscapeSqlLiteral(strOldProbeName.Trim()) + "'";
                        m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);

                        // Update ProbeSingleParameters Table
                        m_strtable = "ProbeSingleParameters";

                        StringBuilder strData1 = new StringBuilder();
                        strData1.Append("UPDATE ProbeSingleParameters SET Shape=?, Diameter=?, ");
                        strData1.Append(" SideA=?, SideB=?, Angle=?, WedgeVelocity=?, DelayLineVelocity=?, Frequency=? ");
                        strData1.Append(" WHERE ProbeKey = ?");

                        SqlCeCommand cmd1 = new SqlCeCommand(strData1.ToString(),m_ProbeConnection);
                        cmd1.Prepare();
                        cmd1.Parameters.Add("@Shape", SqlDbType.SmallInt, 2, "Shape");
                        cmd1.Parameters.Add("@Diameter", SqlDbType.Real, 4, "Diameter");
                        cmd1.Parameters.Add("@SideA", SqlDbType.Real, 4, "SideA");
                        cmd1.Parameters.Add("@SideB", SqlDbType.Real, 4, "SideB");
                        cmd1.Parameters.Add("@Angle", SqlDbType.Real, 4, "Angle");
                        cmd1.Parameters.Add("@WedgeVelocity", SqlDbType.Real, 4, "WedgeVelocity");
                        cmd1.Parameters.Add("@DelayLineVelocity", SqlDbType.Real, 4, "DelayLineVelocity");
                        cmd1.Parameters.Add("@Frequency", SqlDbType.Real, 4, "Frequency");
                        cmd1.Parameters.Add("@ProbeKey", SqlDbType.Int, 4, "ProbeKey");
                        m_ProbeAdapter.UpdateCommand = cmd1;
                        m_ProbeAdapter.UpdateCommand.Parameters["@Shape"].Value = Convert.ToInt16(drProbeSingle["Shape"].ToString());
                        m_ProbeAdapter.UpdateCommand.Parameters["@Diameter"].Value = Convert.ToSingle(drProbeSingle["Diameter"].ToString());
                        m_ProbeAdapter.UpdateCommand.Parameters["@SideA"].Value = Convert.ToSingle(drProbeSingle["SideA"].ToString());
                        m_ProbeAdapter.UpdateCommand.Parameters["@SideB"].Value = Convert.ToSingle(drProbeSingle["SideB"].ToString());
                        m_ProbeAdapter.UpdateCommand.Parameters["@Angle"].Value = Convert.ToSingle(drProbeSingle["Angle"].ToString());
                        m_ProbeAdapter.UpdateCommand.Parameters["@WedgeVelocity"].Value = Convert.ToSingle(drProbeSingle["WedgeVelocity"].ToString());
                        m_ProbeAdapter.UpdateCommand.Parameters["@DelayLineVelocity"].Value = Convert.ToSingle(drProbeSingle["DelayLineVelocity"].ToString());
                        m_ProbeAdapter.UpdateCommand.Parameters["@Frequency"].Value = Convert.ToSingle(drProbeSingle["Frequency"].ToString());
                        m_ProbeAdapter.UpdateCommand.Parameters["@ProbeKey"].Value = iKey;
                        // A probe with no ProbeSingleParameters row affects no rows here and
                        // returns false, even though its name was already updated above.
                        int iRows2 = m_ProbeAdapter.UpdateCommand.ExecuteNonQuery();

                        bSuccess = iRows2 > 0;
                    }
                    else
                    {
                        // Without AllowOverwrite an existing name is refused with
                        // ERROR_PROBE_NAME_EXISTS, and nothing is written.
                        m_ceError = CEAdapterError.ERROR_PROBE_NAME_EXISTS;
                        m_strError = "Probe name already exists";
                        bSuccess = false;
                    }
                }
            }
            catch { }
            // Exceptions are swallowed by the empty catch, and bSuccess keeps whatever value it
            // had, which is false unless a write completed.
            CloseProbeConnection();
            return bSuccess;
        }

        public bool DeleteDGSProbe(string strProbeName)
        {
            // Deletes Probe rows by exact name. Dependent parameter rows are not deleted by this
            // method. It returns false when no row matched or an exception occurred.
            bool bReturn = true;
            try
            {
                OpenProbeConnection();
                m_strtable = "Probe";
                StringBuilder strData = new StringBuilder();
                strData.Append("DELETE FROM Probe WHERE Name=?");
                SqlCeCommand cmd = new SqlCeCommand(strData.ToString(), m_ProbeConnection);
                cmd.Prepare();
                // The name parameter is sized at 30 characters, while the insert methods size the
                // same column at 60.
                cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 30, "Name");
                cmd.Parameters["@Name"].Value = strProbeName;
                int iRows = cmd.ExecuteNonQuery();
                bReturn = iRows > 0;
                CloseProbeConnection();
            }
            catch 
            {
                bReturn = false;
            }
            return bReturn;
        }

        public bool IsProbeUsedInReadings(string strProbeName)
        {
            bool bReturn = false;
            // An unknown name gives key -1, and the query then matches only rows that store -1.
            int iKey = GetProbeKey(strProbeName);

            // Versions 1.0 and 1.1 keep the probe key in STATUS, and 1.2 keeps it in DGSSetup;
            // WriteSurveyReadingTables remaps the same tables.
            switch (m_cDatabaseVersion.Major)
            {
                case 1:
                    switch (m_cDatabaseVersion.Minor)
                    {
                        case 0:
                        case 1:
                            m_strSql = "SELECT STATUS.* FROM DGSSetup INNER JOIN ";
                            m_strSql += "STATUS ON DGSSetup.ReadingKey = STATUS.ReadingKey ";
                            m_strSql += "WHERE (STATUS.ProbeKey = ?)";
                            break;
                        case 2:
                            m_strSql = "SELECT DGSSetup.ReadingKey, DGSSetup.ProbeKey ";
                            m_strSql += "FROM DGSSetup INNER JOIN Reading ON DGSSetup.ReadingKey = Reading.ReadingKey ";
                            m_strSql += "WHERE (DGSSetup.ProbeKey = ?)";
                            break;
                    }
                    break;
            }

            // Every "?" is replaced by the key, so the query text is not used as a parameterised
            // command. For versions outside 1.0 to 1.2 the previous m_strSql is reused unchanged.
            m_strSql = m_strSql.Replace("?", iKey.ToString());

            // The Datalogger connection is opened only after the SQL is built; the fill names its
            // table from the m_strtable value left by GetProbeKey.
            if (!OpenDataloggerConnection()) return false;
            m_DataloggerAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_DataloggerConnection);
            DataTable dt = FillDataTable(m_DataloggerAdapter);
            bReturn = dt.Rows.Count > 0;
            this.CloseDatatloggerConnection();
            return bReturn;
        }

        private Hashtable InsertReadingCustomProbes(DataTable dtCustomProbes)
        {
            // The file's custom probe keys are mapped to keys in this probe database. An existing
            // probe with the same name and matching parameters is reused; any other probe is
            // inserted, if need be under a name chosen by the user.
            Hashtable htKeys = new Hashtable(); // THE EXISTING KEY FROM THE FILE AND THE NEW KEY FROM SYSTEM
            // htRename and htNewProbes are keyed by probe name, so two file probes with the same
            // name make Add throw.
            Hashtable htRename = new Hashtable();
            Hashtable htNewProbes = new Hashtable();
            // Each row must carry Name, Shape, ProbeKey and the seven numeric parameters compared
            // below.
            foreach (DataRow dr in dtCustomProbes.Rows)
            {
                // GET POSSIBLE Probe NAME
                string strName = dr["Name"].ToString();
                int iShape = Convert.ToInt16(dr["Shape"].ToString());
                int iKey = Convert.ToInt32(dr["ProbeKey"].ToString());
                ArrayList arProbePars = new ArrayList();
                // Parameters are rounded to 3 decimals before comparison so float noise does not
                // cause a mismatch; for example, 12.70001 and 12.7 both become 12.7.
                arProbePars.Add((float)Math.Round(Convert.ToSingle(dr["Diameter"].ToString()), 3));
                arProbePars.Add((float)Math.Round(Convert.ToSingle(dr["SideA"].ToString()), 3));
                arProbePars.Add((float)Math.Round(Convert.ToSingle(dr["SideB"].ToString()), 3));
                arProbePars.Add((float)Math.Round(Convert.ToSingle(dr["Angle"].ToString()), 3));
                arProbePars.Add((float)Math.Round(Convert.ToSingle(dr["WedgeVelocity"].ToString()), 3));
                arProbePars.Add((float)Math.Round(Convert.ToSingle(dr["DelayLineVelocity"].ToString()), 3));
                arProbePars.Add((float)Math.Round(Convert.ToSingle(dr["Frequency"].ToString()), 3));

                // A name clash with different shape or parameters sends the probe to renaming, so
                // the library is never overwritten by a file.
                if (ProbeNameExists(strName))
                {
                    int iProbeKey = GetProbeKey(strName);
                    // COMPARE EXISTING Probe PARAMETERS TO THOSE IN NEW FILE TO SEE IF MATCHES OCCUR.
                    DataTable dtFileProbe = GetProbeTable(iProbeKey);
                    // Rows[0] needs the existing probe to have a single-parameter row and a known
                    // type; otherwise this throws to the caller.
                    DataRow drFileProbe = dtFileProbe.Rows[0];
                    int iTestShape = Convert.ToInt16(drFileProbe["Shape"].ToString());
                    ArrayList arTestPars = new ArrayList();
                    arTestPars.Add((float)Math.Round(Convert.ToSingle(drFileProbe["Diameter"].ToString()), 3));
                    arTestPars.Add((float)Math.Round(Convert.ToSingle(drFileProbe["SideA"].ToString()), 3));
                    arTestPars.Add((float)Math.Round(Convert.ToSingle(drFileProbe["SideB"].ToString()), 3));
                    arTestPars.Add((float)Math.Round(Convert.ToSingle(drFileProbe["Angle"].ToString()), 3));
                    arTestPars.Add((float)Math.Round(Convert.ToSingle(drFileProbe["WedgeVelocity"].ToString()), 3));
                    arTestPars.Add((float)Math.Round(Convert.ToSingle(drFileProbe["DelayLineVelocity"].ToString()), 3));
                    arTestPars.Add((float)Math.Round(Convert.ToSingle(drFileProbe["Frequency"].ToString()), 3));

                    // The shape must match first; the seven parameters are then compared in order,
                    // Diameter through Frequency, and the first difference ends the comparison.
                    bool bMatch = iTestShape == iShape;
                    if (bMatch)
                    {
                        for (int i = 0; i < arTestPars.Count; i++)
                        {
                            float f1 = (float)arTestPars[i];
                            float f2 = (float)arProbePars[i];
                            if (f1 != f2)
                            {
                                bMatch = false;
                                break;
                            }
                        }
                    }

                    if (bMatch)
                    {
                        // The file's key maps to the existing probe's key, so readings refer to
                        // the library probe and no copy is inserted. A file key that appears twice
                        // makes Add throw.
                        htKeys.Add(iKey, iProbeKey);
                    }
                    else
                    {
                        htRename.Add(strName, dr);
                    }
                }
                else
                {
                    htNewProbes.Add(strName, dr);
                }
            }

            if ((htRename.Count > 0) || (htNewProbes.Count > 0))
            {
                // The dialog receives the current names, upper-cased, together with both sets of
                // probes.
                ArrayList arProbeNames = GetProbeNames();
                // The progress form is hidden so the modal naming dialog is not covered by it, and
                // it is shown again afterwards.
                frm.Hide();
                frmNewProbeNames namer = new frmNewProbeNames(arProbeNames, htNewProbes, htRename);
                if (namer.ShowDialog() == DialogResult.OK)
                {
                    Application.DoEvents();
                    Hashtable htNames = namer.ProbeNameReference;
                    // New probes are written under their own names; the dialog's name map is
                    // applied only to the renamed set below.
                    IDictionaryEnumerator mEnum = htNewProbes.GetEnumerator();
                    while (mEnum.MoveNext())
                    {
                        DataRow dr = (DataRow)mEnum.Value;
                        int iOld =  Convert.ToInt32(dr["ProbeKey"].ToString());
                        // WriteDGSCustomProbe returns -1 on failure, and that -1 is stored as the
                        // mapped key, so affected readings would get ProbeKey -1.
                        int iNew = WriteDGSCustomProbe(dr);
                        htKeys.Add(iOld, iNew);
                    }

                    IDictionaryEnumerator iEnum = htRename.GetEnumerator();
                    while (iEnum.MoveNext())
                    {
                        DataRow dr = (DataRow)iEnum.Value;
                        // The rename changes the Name of the caller's DataRow in dtCustomProbes
                        // before it is written.
                        string strOldName = dr["Name"].ToString();
                        // The dialog's ProbeNameReference must hold a new name for every renamed
                        // probe, otherwise this lookup throws.
                        dr["Name"] = htNames[strOldName].ToString();
                        int iOld = Convert.ToInt32(dr["ProbeKey"].ToString());
                        int iNew = WriteDGSCustomProbe(dr);
                        htKeys.Add(iOld, iNew);
                    }
                }
                else
                {
                    // A cancelled dialog returns null, and the caller uses this to abort the whole
                    // reading write.
                    htKeys = null;
                }
                // The progress form is shown again in both the OK and the cancel case.
                frm.Show();
            }
            return htKeys;
        }

        private int GetNextProbeKey()
        {
            // Reads every ProbeKey in ascending order; only the last row is used, to find the
            // largest key.
            OpenProbeConnection();
            m_strtable = "ProbeSingleParameters";
            m_strSql = "SELECT ProbeKey FROM Probe ORDER BY ProbeKey ASC";
            m_ProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ProbeConnection);
            DataTable dtKey = this.FillDataTable(m_ProbeAdapter);
            CloseProbeConnection();
            int iKey = -1;
            try
            {
                int iRows = dtKey.Rows.Count;
                // The next key is the largest existing ProbeKey plus 1. An empty table makes the
                // indexer throw, and -1 is returned.
                iKey = Convert.ToInt32(dtKey.Rows[iRows - 1]["ProbeKey"].ToString());
                iKey += 1;
            }
            catch
            {
            }
            return iKey;
        }

        /// <summary>
        /// The query that finds custom probes (probe types 3 and 4) used by a survey is left in
        /// m_strSql. For an epochxt type with an unhandled version, the previous m_strSql is left
        /// there instead.
        /// </summary>
        private void SetDGSCustomProbeSqlCheck(int iSurveyKey)
        {
            // For epochxt the query depends on the version; every other device type always uses
            // the DGSSetup form.
            if (m_eDeviceType == DeviceType.device_epochxt)
            {
                switch (m_cDatabaseVersion.Major)
                {
                    case 1:

                        switch (m_cDatabaseVersion.Minor)
                        {
                            case 0:
                            case 1:
                                m_strtable = "STATUS";
                                m_strSql = "SELECT Survey.SurveyKey, STATUS.* FROM Reading INNER JOIN ";
                                m_strSql += "STATUS ON Reading.ReadingKey = STATUS.ReadingKey INNER JOIN ";
                                m_strSql += "Survey ON Reading.SurveyKey = Survey.SurveyKey INNER JOIN ";
                                m_strSql += "DGSSetup ON Reading.ReadingKey = DGSSetup.ReadingKey ";
                                // The survey key is a number, so it is appended to the SQL text
                                // directly.
                                m_strSql += "WHERE (Survey.SurveyKey = " + iSurveyKey.ToString() + ") AND ((STATUS.ProbeTypeKey = 3) OR ";
                                m_strSql += "(STATUS.ProbeTypeKey = 4))";
                                break;
                            case 2:
                                m_strtable = "DGSSetup";
                                m_strSql = "SELECT Survey.SurveyKey, DGSSetup.* FROM Reading INNER JOIN ";
                                m_strSql += "DGSSetup ON Reading.ReadingKey = DGSSetup.ReadingKey INNER JOIN ";
                                m_strSql += "Survey ON Reading.SurveyKey = Survey.SurveyKey ";
                                m_strSql += "WHERE (Survey.SurveyKey = " + iSurveyKey.ToString() + ") AND ((DGSSetup.ProbeTypeKey = 3) OR ";
                                m_strSql += "(DGSSetup.ProbeTypeKey = 4))";
                                break;
                        }

                        break;
                }
            }
            else
            {
                m_strtable = "DGSSetup";
                m_strSql = "SELECT Survey.SurveyKey, DGSSetup.* FROM Reading INNER JOIN ";
                m_strSql += "DGSSetup ON Reading.ReadingKey = DGSSetup.ReadingKey INNER JOIN ";
                m_strSql += "Survey ON Reading.SurveyKey = Survey.SurveyKey ";
                m_strSql += "WHERE (Survey.SurveyKey = " + iSurveyKey.ToString() + ") AND ((DGSSetup.ProbeTypeKey = 3) OR ";
                m_strSql += "(DGSSetup.ProbeTypeKey = 4))";
            }
        }

        #endregion DGS Probe Library

        #region General Table

        private void ReadGeneralTable()
        {
            // The open result is not checked; the null connection test below decides instead.
            this.OpenParameterConnection();
            m_htGeneral = new Hashtable();

            m_strtable = "General";
            if (m_ParameterConnection != null)
            {
                m_strSql = "SELECT * FROM General";
                // The adapter is rebuilt on the open connection; FillDataTable then sets the
                // select command again.
                m_ParameterAdapter = new SqlCeDataAdapter(m_strSql, m_ParameterConnection);
                DataTable dt = this.FillDataTable(m_strSql, DeviceDatabase.Parameters);
                // The table is stored under SPLASHSCREEN, the same key RxHtBuffer is asked for.
                m_htGeneral.Add("SPLASHSCREEN", dt);
            }
            else
                m_ceError = CEAdapterError.ERROR_OPENING_DATABASE;

            // The close also runs after a failed open; Close and ClosePipe skip null fields.
            this.CloseParameterConnection();
        }

        private Hashtable GetGeneralTable()
        {
            return m_htGeneral;
        }

        /// <summary>
        /// Writes the five splash screen fields and returns true when a row was updated or
        /// inserted.
        /// </summary>
        private bool WriteSplashScreen(Hashtable htUploadFile)
        {
            int iRows = -1;
            // A GeneralKey above 0 updates the first existing General row, using its stored key in
            // place of the one passed. A key of 0 or less inserts a new row.
            int iKey = (int)htUploadFile["GeneralKey"];

            m_strtable = "General";
            // The GeneralKey cast above runs before this open, so a missing or non-int entry
            // throws before anything is opened.
            if (!this.OpenParameterConnection()) return false;
            if (iKey > 0)
            {
                m_strSql = "SELECT * FROM General";
                // This fill uses the Parameter adapter created by the open, with the General name
                // set above.
                DataTable dt = this.FillDataTable(m_strSql, DeviceDatabase.Parameters);
                if (dt.Rows.Count > 0)
                {
                    iKey = Convert.ToInt32(dt.Rows[0]["GeneralKey"].ToString());
                }

                StringBuilder strData = new StringBuilder();
                SqlCeCommand cmd = new SqlCeCommand();

                // Five fields and the key make six ? marks, matched by position to the six
                // parameters added below.
                strData.Append("UPDATE General SET ");
                strData.Append("SplashScreenField1=?, ");
                strData.Append("SplashScreenField2=?, ");
                strData.Append("SplashScreenField3=?, ");
                strData.Append("SplashScreenField4=?, ");
                strData.Append("SplashScreenField5=? ");
                strData.Append("WHERE GeneralKey =?");

                cmd = new SqlCeCommand(strData.ToString(), m_ParameterConnection);
                cmd.Prepare();

                cmd.Parameters.Add("@SplashScreenField1", SqlDbType.NVarChar, 40, "SplashScreenField1");
                cmd.Parameters.Add("@SplashScreenField2", SqlDbType.NVarChar, 40, "SplashScreenField2");
                cmd.Parameters.Add("@SplashScreenField3", SqlDbType.NVarChar, 40, "SplashScreenField3");
                cmd.Parameters.Add("@SplashScreenField4", SqlDbType.NVarChar, 40, "SplashScreenField4");
                cmd.Parameters.Add("@SplashScreenField5", SqlDbType.NVarChar, 40, "SplashScreenField5");
                cmd.Parameters.Add("@GeneralKey", SqlDbType.Int, 4, "GeneralKey");
                m_ParameterAdapter.UpdateCommand = cmd;

                for (int i = 0; i < 5; i++)
                {
                    string strKey = string.Format("SplashScreenField{0}", i + 1);
                    // Each SplashScreenField1 to SplashScreenField5 key must be present; values
                    // are sent as text of up to 40 characters.
                    m_ParameterAdapter.UpdateCommand.Parameters["@" + strKey].Value = htUploadFile[strKey].ToString();
                }
                
                m_ParameterAdapter.UpdateCommand.Parameters["@GeneralKey"].Value = iKey;
                // If no General row has that key, no row changes and the method returns false.
                iRows = m_ParameterAdapter.UpdateCommand.ExecuteNonQuery();

            }
            else
            {
                StringBuilder strData = new StringBuilder();
                // An insert leaves the report header columns for the database to fill with its
                // defaults.
                strData.Append("INSERT INTO General (SplashScreenField1, SplashScreenField2, SplashScreenField3, SplashScreenField4, SplashScreenField5) VALUES (?, ?, ?, ?, ?)");
                SqlCeCommand cmd = new SqlCeCommand(strData.ToString(), m_ParameterConnection);
                cmd.Prepare();

                cmd.Parameters.Add("@SplashScreenField1", SqlDbType.NVarChar, 40, "SplashScreenField1");
                cmd.Parameters.Add("@SplashScreenField2", SqlDbType.NVarChar, 40, "SplashScreenField2");
                cmd.Parameters.Add("@SplashScreenField3", SqlDbType.NVarChar, 40, "SplashScreenField3");
                cmd.Parameters.Add("@SplashScreenField4", SqlDbType.NVarChar, 40, "SplashScreenField4");
                cmd.Parameters.Add("@SplashScreenField5", SqlDbType.NVarChar, 40, "SplashScreenField5");
                m_ParameterAdapter.InsertCommand = cmd;

                for (int i = 0; i < 5; i++)
                {
                    string strKey = string.Format("SplashScreenField{0}", i + 1);
                    m_ParameterAdapter.InsertCommand.Parameters["@" + strKey].Value = htUploadFile[strKey].ToString();
                }
                iRows = m_ParameterAdapter.InsertCommand.ExecuteNonQuery();

            }

            this.CloseParameterConnection();
            return iRows > 0;
        }
        
        /// <summary>
        /// Updates the eight report header labels and eight fields of the General row given by
        /// GeneralKey; it returns false when no row matched or the open failed.
        /// </summary>
        private bool WriteReportHeaders(Hashtable htUpload)
        {
            m_strtable = "General";
            if (!this.OpenParameterConnection()) return false;

            StringBuilder strData = new StringBuilder();
            SqlCeCommand cmd;

            // Sixteen columns and the key make seventeen ? marks, in the same order as the
            // parameters.
            strData.Append("UPDATE General SET ");
            strData.Append("ReportHeaderLabel1=?, ");
            strData.Append("ReportHeaderLabel2=?, ");
            strData.Append("ReportHeaderLabel3=?, ");
            strData.Append("ReportHeaderLabel4=?, ");
            strData.Append("ReportHeaderLabel5=?, ");
            strData.Append("ReportHeaderLabel6=?, ");
            strData.Append("ReportHeaderLabel7=?, ");
            strData.Append("ReportHeaderLabel8=?, ");
            strData.Append("ReportHeaderField1=?, ");
            strData.Append("ReportHeaderField2=?, ");
            strData.Append("ReportHeaderField3=?, ");
            strData.Append("ReportHeaderField4=?, ");
            strData.Append("ReportHeaderField5=?, ");
            strData.Append("ReportHeaderField6=?, ");
            strData.Append("ReportHeaderField7=?, ");
            strData.Append("ReportHeaderField8=? ");
            strData.Append("WHERE GeneralKey =?");

            cmd = new SqlCeCommand(strData.ToString(), m_ParameterConnection);
            cmd.Parameters.Add("@ReportHeaderLabel1", SqlDbType.NVarChar, 40, "ReportHeaderLabel1");
            cmd.Parameters.Add("@ReportHeaderLabel2", SqlDbType.NVarChar, 40, "ReportHeaderLabel2");
            cmd.Parameters.Add("@ReportHeaderLabel3", SqlDbType.NVarChar, 40, "ReportHeaderLabel3");
            cmd.Parameters.Add("@ReportHeaderLabel4", SqlDbType.NVarChar, 40, "ReportHeaderLabel4");
            cmd.Parameters.Add("@ReportHeaderLabel5", SqlDbType.NVarChar, 40, "ReportHeaderLabel5");
            cmd.Parameters.Add("@ReportHeaderLabel6", SqlDbType.NVarChar, 40, "ReportHeaderLabel6");
            cmd.Parameters.Add("@ReportHeaderLabel7", SqlDbType.NVarChar, 40, "ReportHeaderLabel7");
            cmd.Parameters.Add("@ReportHeaderLabel8", SqlDbType.NVarChar, 40, "ReportHeaderLabel8");
            cmd.Parameters.Add("@ReportHeaderField1", SqlDbType.NVarChar, 60, "ReportHeaderField1");
            cmd.Parameters.Add("@ReportHeaderField2", SqlDbType.NVarChar, 60, "ReportHeaderField2");
            cmd.Parameters.Add("@ReportHeaderField3", SqlDbType.NVarChar, 60, "ReportHeaderField3");
            cmd.Parameters.Add("@ReportHeaderField4", SqlDbType.NVarChar, 60, "ReportHeaderField4");
            cmd.Parameters.Add("@ReportHeaderField5", SqlDbType.NVarChar, 60, "ReportHeaderField5");
            cmd.Parameters.Add("@ReportHeaderField6", SqlDbType.NVarChar, 60, "ReportHeaderField6");
            cmd.Parameters.Add("@ReportHeaderField7", SqlDbType.NVarChar, 60, "ReportHeaderField7");
            cmd.Parameters.Add("@ReportHeaderField8", SqlDbType.NVarChar, 60, "ReportHeaderField8");
            cmd.Parameters.Add("@GeneralKey", SqlDbType.Int, 4, "GeneralKey");
            cmd.Prepare();

            m_ParameterAdapter.UpdateCommand = cmd;
            for (int i = 0; i < 8; i++)
            {
                string strKey1 = string.Format("ReportHeaderLabel{0}", i + 1);
                string strKey2 = string.Format("ReportHeaderField{0}", i + 1);
                // The upload must hold every ReportHeaderLabelN and ReportHeaderFieldN key for N
                // from 1 to 8; a missing one throws.
                m_ParameterAdapter.UpdateCommand.Parameters["@" + strKey1].Value = htUpload[strKey1].ToString();
                m_ParameterAdapter.UpdateCommand.Parameters["@" + strKey2].Value = htUpload[strKey2].ToString();
            }
            // GeneralKey must be present in htUpload and boxed as an int, because the explicit
            // cast throws for any other type.
            m_ParameterAdapter.UpdateCommand.Parameters["@GeneralKey"].Value = (int)htUpload["GeneralKey"];
            int iRows = m_ParameterAdapter.UpdateCommand.ExecuteNonQuery();

            this.CloseParameterConnection();
            
            return iRows > 0;
        }

        #endregion General Table

        #region Editable Parameters

        private DataTable GetPAProbeTable(int iProbeKey)
        {
            // The open result is not checked; after a failed open the adapter is null and the
            // assignment below throws.
            OpenPAProbeConnection();
            m_strSql = string.Format("SELECT * FROM PAProbe WHERE PAProbeKey = {0}", iProbeKey);
            m_PAProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_PAProbeConnection);
            DataTable dt = this.FillDataTable(m_PAProbeAdapter);
            this.ClosePAProbeConnection();
            return dt;
        }

        private DataTable GetPAProbeTable(ArrayList arKeys)
        {
            m_strtable = "PAProbe";
            DataTable dt = new DataTable(m_strtable);
            
            if (arKeys.Count > 0)
            {
                OpenPAProbeConnection();
                m_strSql = "SELECT * FROM PAProbe WHERE ";
                // The query is built as an OR chain of keys, for example keys 3 and 7 give
                // "PAProbeKey = 3 OR PAProbeKey = 7". An empty list returns an empty table without
                // opening the database.
                for (int i = 0; i < (arKeys.Count - 1); i++)
                {
                    // The earlier keys must be boxed ints for this cast; the last key is only
                    // converted with ToString.
                    int iKey = (int)arKeys[i];
                    m_strSql += "PAProbeKey = " + iKey.ToString() + " OR ";
                }
                m_strSql += "PAProbeKey = " + arKeys[arKeys.Count - 1].ToString();
                // After a failed open the adapter or connection is null, and the empty table made
                // above is returned.
                if ((m_PAProbeAdapter != null) && (m_PAProbeConnection != null))
                {
                    m_PAProbeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_PAProbeConnection);
                    dt = this.FillDataTable(m_PAProbeAdapter);
                }
                ClosePAProbeConnection();
            }
            return dt;
        }

        private void ReadEditableParams()
        {
            // Maps each editable parameter name to a map of unit to ParameterKey text.
            Hashtable htKeys = new Hashtable();
            m_strtable = "parameter";
            // Without the database there is nothing to read; the error is already recorded.
            if (!OpenParameterConnection()) return;
            // The value list is replaced only after a successful open; a failed open leaves the
            // previous contents.
            m_htValueList = new Hashtable();
            m_ParameterAdapter.SelectCommand = new SqlCeCommand("SELECT * FROM parameter", m_ParameterConnection);
            DataTable dt1 = this.FillDataTable(m_ParameterAdapter);

            if (dt1 != null)
            {
                foreach (string strParam in m_arEditableParams)
                {
                    Hashtable htKeyU = new Hashtable();
                    // Every row is scanned once for each editable parameter: 11 passes over the
                    // parameter table.
                    foreach (DataRow dr in dt1.Rows)
                    {
                        string strTest = dr["parameterID"].ToString();
                        if (strTest == strParam)
                        {
                            string strUnit = dr["unit"].ToString();
                            string strKey = dr["ParameterKey"].ToString();
                            // Only the first ParameterKey found for each parameter and unit pair
                            // is kept.
                            if (!htKeyU.ContainsKey(strUnit))
                                htKeyU.Add(strUnit, strKey);
                        }
                    }
                    // A parameter with no rows still gets an empty unit map, so the second loop
                    // never finds a null entry.
                    htKeys.Add(strParam, htKeyU);
                }

                // The full parameter table is also returned, under the key ParameterTable.
                m_htValueList.Add("ParameterTable", dt1);
                m_strtable = "ValueList";
                foreach (string strParamKey in m_arEditableParams)
                {
                    Hashtable htTestKeys = (Hashtable)htKeys[strParamKey];
                    IDictionaryEnumerator idEnum = htTestKeys.GetEnumerator();
                    while (idEnum.MoveNext())
                    {
                        // Value lists are keyed by parameter and unit, such as "param_Vel-mm".
                        string strKey = strParamKey + "-" + idEnum.Key.ToString();
                        // The ParameterKey was stored as text above and is parsed back to a number
                        // here.
                        int iKey = Convert.ToInt32(idEnum.Value.ToString());
                        string strSql = string.Format("SELECT * FROM ValueList WHERE ParameterKey = {0}",iKey);
                        m_ParameterAdapter.SelectCommand = new SqlCeCommand(strSql, m_ParameterConnection);
                        DataTable dt = FillDataTable(m_ParameterAdapter);
                        if(!m_htValueList.ContainsKey(strKey))
                        {
                            m_htValueList.Add(strKey, dt);
                        }
                    }
                }
            }
            else
                m_htValueList = null;

            CloseParameterConnection();
        }

        /// <summary>
        /// Replaces value lists in the Parameter database from uploaded tables. There is no try
        /// here, so a failing query throws to the caller with the connection still open and the
        /// lists partly rewritten.
        /// </summary>
        private bool WriteEditableParams(Hashtable htUpload)
        {
            m_strtable = "parameter";
            if (!OpenParameterConnection()) return false;
            // The value list is cleared and not refilled, so RxHtBuffer("EP") after a write
            // returns an empty hashtable until the next read.
            m_htValueList = new Hashtable();
            m_ParameterAdapter.SelectCommand = new SqlCeCommand("SELECT * FROM parameter", m_ParameterConnection);
            DataTable dt1 = FillDataTable(m_ParameterAdapter);
            bool bSuccess = false;
            IDictionaryEnumerator idEnum = htUpload.GetEnumerator();
            while (idEnum.MoveNext())
            {
                DataTable dt = (DataTable)idEnum.Value;
                // Upload keys carry no prefix; for example "Vel" is looked up as "param_Vel".
                string strKey = "param_" + idEnum.Key.ToString();
                int iUnit = 0;
                // A column's position is its unit index, and its values are read through dr[iUnit]
                // below.
                foreach (DataColumn dc in dt.Columns)
                {
                    string stCol = dc.ColumnName;
                    // Each column is mapped to a unit string: Selection and English map to "in",
                    // Metric maps to "mm", and any other column maps to "µs". The value list for
                    // that parameter and unit is then replaced in full.
                    if (stCol == "Selection") stCol = "in";
                    else if (stCol == "Metric") stCol = "mm";
                    else if (stCol == "English") stCol = "in";
                    else stCol = 'µ' + "s";
                    
                    // For example, key "Vel" and column "Metric" give the filter
                    // parameterID='param_Vel' AND unit='mm'.
                    string strQuery = "parameterID='" + strKey+ "' AND unit='" + stCol + "'";
                    DataRow[] rows = dt1.Select(strQuery);

                    if (rows.Length > 0)
                    {
                        int iParameterKey = Convert.ToInt32(rows[0]["ParameterKey"].ToString());

                        m_strtable = "ValueList";
                        // The old list for that parameter and unit is deleted in full before the
                        // new rows are inserted.
                        m_ParameterAdapter.DeleteCommand = new SqlCeCommand("DELETE FROM ValueList WHERE ParameterKey = " + iParameterKey.ToString(), m_ParameterConnection);
                        m_ParameterAdapter.DeleteCommand.ExecuteNonQuery();

                        foreach (DataRow dr in dt.Rows)
                        {
                            StringBuilder strData = new StringBuilder();
                            strData.Append("INSERT INTO ValueList (ParameterKey, name, value) VALUES (?, ?, ?)");

                            SqlCeCommand cmd = new SqlCeCommand(strData.ToString(), m_ParameterConnection);
                            cmd.Prepare();
                            cmd.Parameters.Add("@ParameterKey", SqlDbType.Int, 4, "ParameterKey");
                            // The name parameter is sized at 10 characters, so longer value text
                            // does not fit this column.
                            cmd.Parameters.Add("@name", SqlDbType.NVarChar, 10, "name");
                            cmd.Parameters.Add("@value", SqlDbType.Real, 4, "value");
                            m_ParameterAdapter.InsertCommand = cmd;

                            m_ParameterAdapter.InsertCommand.Parameters["@ParameterKey"].Value = iParameterKey;
                            // The same cell supplies both the name and the numeric value, so each
                            // cell must parse as a float.
                            m_ParameterAdapter.InsertCommand.Parameters["@name"].Value = dr[iUnit].ToString();
                            m_ParameterAdapter.InsertCommand.Parameters["@value"].Value = Convert.ToSingle(dr[iUnit].ToString());
                            int iRows = m_ParameterAdapter.InsertCommand.ExecuteNonQuery();
                        }
                    }
                    // iUnit is the column index, so it advances even when no parameter matches the
                    // column.
                    iUnit++;
                }
                
                
            }
            // True is returned whenever no exception occurred, even if no column matched a
            // parameter.
            bSuccess = true;
            CloseParameterConnection();
            return bSuccess;
        }

        private Hashtable GetEditableParams()
        {
            return m_htValueList;
        }
        #endregion Editable Parameters

        #region Device Reading Types
        private void ReadReadingTypes()
        {
            // The map is cleared before the open, so a failed open leaves it empty rather than
            // holding an earlier result.
            m_htValueList = new Hashtable();
            m_strtable = "parameter";
            if (!OpenDataloggerConnection()) return;
            m_htValueList = new Hashtable();
            // In LIKE an underscore matches any single character, so this pattern also accepts
            // names that have other characters where the underscores are.
            m_DataloggerAdapter.SelectCommand = new SqlCeCommand("SELECT * FROM parameter WHERE parameterID LIKE 'param_R_%'", m_DataloggerConnection);
            DataTable dt1 = FillDataTable(m_DataloggerAdapter);
            if (dt1 != null)
            {
                foreach (DataRow dr in dt1.Rows)
                {
                    // Each entry maps ParameterKey text to the parameterID text.
                    m_htValueList.Add(dr["ParameterKey"].ToString(), dr["parameterID"].ToString());
                }
            }
            CloseDatatloggerConnection();
        }

        private Hashtable GetReadingTypes()
        {
            return m_htValueList;
        }

        #endregion Device Reading Types

        #region Measurement Scheme

        private bool ReadMeasurementSchemeTable()
        {
            return ReadMeasurementSchemeTable("");
        }

        private bool ReadMeasurementSchemeTable(string strDescription)
        {
            // Returns false only when the open fails or MeasScheme is missing; a failed fill still
            // returns true.
            bool bSuccess = true;
            if (OpenParameterConnection())
            {
                // Support is decided by whether a MeasScheme table exists in the schema, not by
                // the version number.
                if (IsMeasurementSchemeSupported())
                {
                    try
                    {
                        m_strtable = "MeasScheme";
                        m_htValueList = new Hashtable();
                        // An empty description selects every scheme; otherwise only schemes with
                        // that exact description.
                        if (strDescription == "")
                            m_ParameterAdapter.SelectCommand = new SqlCeCommand("SELECT * FROM MeasScheme", m_ParameterConnection);
                        else
                            m_ParameterAdapter.SelectCommand = new SqlCeCommand("SELECT * FROM MeasScheme WHERE Description='" + EscapeSqlLiteral(strDescription) + "'", m_ParameterConnection);
                        DataTable dt1 = FillDataTable(m_ParameterAdapter);
                        m_htValueList.Add("MeasScheme", dt1);
                    }
                    catch
                    {
                        // An exception leaves a null map while bSuccess stays true.
                        m_htValueList = null;
                    }
                }
                else
                {
                    m_ceError = CEAdapterError.ERROR_NOT_SUPPORTED_IN_THIS_VERSION;
                    m_htValueList = null;
                    bSuccess = false;
                }
            }
            else
            {
                m_ceError = CEAdapterError.ERROR_OPENING_DATABASE;
                m_htValueList = null;
                bSuccess = false;
            }
            // Close and ClosePipe skip null fields, so this also runs after a failed open.
            CloseParameterConnection();
            return bSuccess;
        }

        /// <summary>
        /// Adds measurement schemes from comma-separated records, offering conflicts for renaming.
        /// Only SqlCeException is caught; other exceptions, such as a record with too few values,
        /// reach the caller.
        /// </summary>
        private bool WriteMeasurementSchemeTable(Hashtable htdata)
        {
            bool isSuccess = true;
            if (!OpenParameterConnection()) return false;
            // MeasSchemes must be a string array, each entry being a name followed by
            // comma-separated reading parameters.
            string[] arScheme = (string[])htdata["MeasSchemes"];

            Hashtable htOverWrite = new Hashtable();
            Hashtable htWrite = new Hashtable();

            DataTable dtScheme = new DataTable("Scheme");
            dtScheme.Columns.Add("Description");
            // The epochxt type stores 5 reading parameters per scheme and other types store 6.
            // Each input record must have at least that many comma-separated values after the
            // name.
            int iTo = (m_eDeviceType == DeviceType.device_epochxt) ? 5 : 6;
            for (int i = 1; i <= iTo; i++)
            {
                dtScheme.Columns.Add(string.Format("ReadingParam{0}", i));
            }
            try
            {
                ArrayList arNames = new ArrayList();

                foreach (string strRec in arScheme)
                {
                    // For example "Scheme A, P1, P2, P3, P4, P5" on an epochxt gives Description
                    // "Scheme A" and ReadingParam1 to 5; any values after the iTo-th are ignored.
                    string[] arParams = strRec.Split(',');
                    string strName = arParams[0];
                    // Every name in the upload is collected for the dialog, unchanged ones
                    // included.
                    arNames.Add(strName);

                    DataRow dr = dtScheme.NewRow();
                    dr["Description"] = strName;
                    for (int i = 1; i <= iTo; i++)
                    {
                        string getKey = string.Format("ReadingParam{0}", i);
                        dr[getKey] = arParams[i].Trim();
                    }

                    // MeasurementSetupNameExists and ReadMeasurementSchemeTable each open and
                    // close the Parameter connection, so the connection opened at the start is
                    // closed after the first check.
                    if (MeasurementSetupNameExists(strName))
                    {
                        // m_htValueList is replaced by the single-name read, and the first
                        // matching row is compared.
                        ReadMeasurementSchemeTable(strName);
                        DataTable dtTest = (DataTable)m_htValueList["MeasScheme"];
                        DataRow drTest = dtTest.Rows[0];
                        int iMatch = 0;
                        for (int i = 1; i <= iTo; i++)
                        {
                            string getKey = string.Format("ReadingParam{0}", i);
                            // Values are compared after trimming and are case-sensitive.
                            if (drTest[getKey].ToString().Trim() == arParams[i].Trim())
                            {
                                iMatch += 1;
                            }
                        }
                        // A scheme whose stored parameters differ in any column is sent to the
                        // rename dialog; an identical one is neither written nor offered again.
                        if(iMatch < iTo)
                            htOverWrite.Add(strName, dr);
                    }
                    else
                    {
                        // The same name twice in one upload makes this Add throw
                        // ArgumentException, which the SqlCeException catch does not handle.
                        htWrite.Add(strName, dr);
                    }
                }

                if ((htWrite.Count > 0) || (htOverWrite.Count > 0))
                {
                    DialogResult result = DialogResult.OK;
                    // The dialog receives all names and the conflicting schemes; no new-scheme
                    // table is passed to it.
                    frmNewProbeNames namer = new frmNewProbeNames(false, arNames, (Hashtable)null, htOverWrite);
                    if (htOverWrite.Count > 0)
                    {
                        // The dialog is shown only when there are conflicts; if it is cancelled,
                        // nothing is written, including the new schemes.
                        result = namer.ShowDialog();
                        if (result == DialogResult.OK)
                        {
                            // Every key in the dialog's name map is looked up in htOverWrite, and
                            // the renamed row is added under its new name. A new name already in
                            // htWrite makes Add throw.
                            Hashtable htNames = namer.ProbeNameReference;
                            IDictionaryEnumerator iEnum = htNames.GetEnumerator();
                            while (iEnum.MoveNext())
                            {
                                string strOldName = iEnum.Key.ToString();
                                string strNewName = iEnum.Value.ToString();
                                DataRow dr = (DataRow)htOverWrite[strOldName];
                                dr["Description"] = strNewName;
                                htWrite.Add(strNewName, dr);
                            }
                        }
                    }

                    // With no conflicts the result stays OK, and only the new schemes are written.
                    if (result == DialogResult.OK)
                    {
                        // The name checks above closed the connection, so it is opened again
                        // before writing.
                        OpenParameterConnection();

                        IDictionaryEnumerator mEnum = htWrite.GetEnumerator();
                        // Rows are inserted through a rowset on the table itself rather than
                        // through SQL commands.
                        Primeworks.DesktopSqlCe.SqlCeDatabase db = m_ParameterConnection.SqlCeDatabase;
                        db.LoadSchema();
                        Primeworks.DesktopSqlCe.SqlCeTable table = db.Tables["MeasScheme"];
                        Primeworks.DesktopSqlCe.SqlCeRowset rowset = table.Open();

                        while (mEnum.MoveNext())
                        {
                            DataRow dr = (DataRow)mEnum.Value;

                            // The next key is MAX(MeasSchemeKey)+1 and is read again for each row,
                            // because rows inserted earlier raise the maximum. An empty table
                            // gives 0.
                            int key = GetNextMeasurementSchemeKey();
                            rowset.PrepareRow();

                            DataColumnCollection coll = dr.Table.Columns;
                            StringBuilder sb = new StringBuilder();
                            foreach (DataColumn col in coll)
                            {
                                string name = col.ColumnName;
                                // Only columns the MeasScheme table has are set; for example
                                // ReadingParam6 is skipped on a table without it.
                                if (rowset.Columns.Contains(name))
                                {
                                    rowset.SetValue(name, dr[name]);
                                }
                            }
                            // MeasSchemeKey is written as a short to match its column, which
                            // limits keys to 32767.
                            rowset.SetValue("MeasSchemeKey", (short)key);
                            rowset.Insert();
                            key++;
                        }
                        // The rowset is closed only after every row has been inserted.
                        rowset.Close();
                        rowset.Dispose();
                    }
                    CloseParameterConnection();
                }
            }
            catch (SqlCeException cex)
            {
                m_strError = cex.Message;
                isSuccess = false;
            }
            return isSuccess;
        }

        private bool DeleteMeasurementScheme(string p)
        {
            bool bSuccess = true;
            try
            {
                // The open result is not checked; a failure surfaces as an exception, and the
                // catch turns it into false.
                OpenParameterConnection();
                // "*" deletes all schemes, with no key renumbering.
                if (p == "*")
                {
                    DeleteAllMeasurementScheme();
                }
                else
                {
                    // The key is found before the delete so that the later keys can be shifted
                    // down after it.
                    int iKey = GetMeasurementSchemeKey(p);
                    m_strSql = "DELETE FROM MeasScheme WHERE Description='" + EscapeSqlLiteral(p) + "'";
                    SqlCeCommand cmd = new SqlCeCommand(m_strSql, m_ParameterConnection);
                    cmd.Prepare();
                    int iRows = cmd.ExecuteNonQuery();

                    bSuccess = iRows > 0;

                    // Keys above the deleted one are shifted down by one so they stay contiguous;
                    // nothing is shifted when the description was not found.
                    if (bSuccess)
                    {
                        // For example, deleting key 1 from keys 0, 1, 2 and 3 leaves 0, 1 and 2.
                        // If several rows shared the description, only the first one's key is
                        // used.
                        m_strSql = string.Format("UPDATE MeasScheme SET MeasSchemeKey = MeasSchemeKey - 1 WHERE (MeasSchemeKey > {0})", iKey);
                        SqlCeCommand cmd1 = new SqlCeCommand(m_strSql, m_ParameterConnection);
                        iRows = cmd1.ExecuteNonQuery();
                    }
                }
                CloseParameterConnection();
            }
            catch { bSuccess = false; }
            return bSuccess;
        }

        private bool DeleteAllMeasurementScheme()
        {
            bool bSuccess = false;
            try
            {
                m_strtable = "MeasScheme";
                m_strSql = "DELETE FROM MeasScheme";
                SqlCeCommand cmd = new SqlCeCommand(m_strSql, m_ParameterConnection);
                cmd.Prepare();
                int iRows = cmd.ExecuteNonQuery();
                // An empty table gives false even though nothing failed.
                bSuccess = iRows > 0;
            }
            catch { bSuccess = false; }
            return bSuccess;
        }

        private Hashtable GetMeasurementScheme()
        {
            return m_htValueList;
        }

        private int GetMeasurementSchemeKey(string strDescription)
        {
            int iRow = -1;
            m_ParameterAdapter.SelectCommand = new SqlCeCommand("SELECT * FROM MeasScheme WHERE Description = '" + EscapeSqlLiteral(strDescription) + "'", m_ParameterConnection);
            try
            {
                // The scalar result is discarded; the fill below runs the same query again and
                // reads the key from it.
                m_ParameterAdapter.SelectCommand.ExecuteScalar();
                DataTable dt1 = FillDataTable(m_ParameterAdapter);
                if (dt1 != null)
                {
                    if (dt1.Rows.Count > 0)
                    {
                        DataRow dr = dt1.Rows[0];
                        iRow = Convert.ToInt32(dr["MeasSchemeKey"].ToString());
                    }
                }
            }
            catch 
            {
                iRow = -1;
            }
            return iRow;
        }

        private int GetNextMeasurementSchemeKey()
        {
            int iRow = -1;
            m_ParameterAdapter.SelectCommand = new SqlCeCommand("SELECT MAX(MeasSchemeKey) FROM MeasScheme", m_ParameterConnection);
            try
            {
                // MAX over an empty table gives DBNull, whose text is empty, so iRow becomes -1
                // and 0 is returned. A maximum of 4 returns 5.
                object obj = m_ParameterAdapter.SelectCommand.ExecuteScalar();
                if (obj != null)
                {
                    string str = obj.ToString();
                    iRow = !string.IsNullOrEmpty(str) ? int.Parse(str) : -1;
                }
            }
            catch
            {
                iRow = -1;
            }
            return iRow + 1;
        }

        private ArrayList GetMeasurementSchemeNames(int iKey)
        {
            OpenParameterConnection();

            ArrayList arSchemeNames = new ArrayList();
            // iKey of -1 lists every scheme name; names are upper-cased and trimmed like the probe
            // names.
            m_strSql = "SELECT MeasScheme.Name FROM MeasScheme";
            if (iKey > -1)
                m_strSql += " WHERE MeasSchemeKey = " + iKey.ToString();

            m_ParameterAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ParameterConnection);
            DataTable dt = FillDataTable(m_ParameterAdapter);

            foreach (DataRow dr in dt.Rows)
            {
                arSchemeNames.Add(dr["Name"].ToString().ToUpper().Trim());
            }

            CloseParameterConnection();

            return arSchemeNames;
        }

        private bool IsMeasurementSchemeSupported()
        {
            bool bReturn = false;
            
            try
            {
                // m_ParameterDbase must be open; a null database throws, and the catch reports
                // ERROR_NOT_SUPPORTED_IN_THIS_VERSION.
                m_ParameterDbase.LoadSchema();
                SqlCeTableCollection tables = m_ParameterDbase.Tables;

                foreach(SqlCeTable table in tables)
                {
                    // The table name comparison is exact and case-sensitive.
                    if(table.Name == "MeasScheme")
                    {
                        bReturn = true;
                        break;
                    }
                }
            }
            catch
            {
                bReturn = false;
                m_ceError = CEAdapterError.ERROR_NOT_SUPPORTED_IN_THIS_VERSION;
            }

            return bReturn;
        }

        private bool MeasurementSetupNameExists(string strName)
        {
            bool bReturn = false;
            if (OpenParameterConnection())
            {
                // A new adapter replaces the one created by the open before its select command is
                // set.
                m_ParameterAdapter = new SqlCeDataAdapter();
                m_strtable = "MeasScheme";
                m_strSql = string.Format("SELECT * FROM MeasScheme WHERE Description = '{0}'", EscapeSqlLiteral(strName.Trim()));
                m_ParameterAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_ParameterConnection);
                DataTable dt = FillDataTable(m_ParameterAdapter);
                if (dt != null)
                {
                    // A failed fill gives null and is treated as "name not found".
                    bReturn = dt.Rows.Count > 0;
                }
                CloseParameterConnection();
            }
            return bReturn;
        }
        #endregion Measurement Scheme

        #region MIPA Support
        
        private DataTable GetPAWedgeTable(int iKey)
        {
            OpenPAWedgeConnection();
            // Reads one PA wedge row by key from the shared PAProbeWedge file through the wedge
            // pipe.
            m_strSql = string.Format("SELECT * FROM PAWedge WHERE PAWedgeKey = {0}", iKey);
            m_PAWedgeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_PAWedgeConnection);
            DataTable dt = this.FillDataTable(m_PAWedgeAdapter);
            this.ClosePAWedgeConnection();
            return dt;
        }
        private DataTable GetPAWedgeTable(ArrayList arKeys)
        {
            m_strtable = "PAWedge";
            DataTable dt = new DataTable(m_strtable);
            
            // The key list is joined with OR the same way as in GetPAProbeTable; an empty list
            // returns an empty table without opening the file.
            if (arKeys.Count > 0)
            {
                OpenPAWedgeConnection();
                m_strSql = "SELECT * FROM PAWedge WHERE ";
                for (int i = 0; i < (arKeys.Count - 1); i++)
                {
                    int iKey = (int)arKeys[i];
                    m_strSql += "PAWedgeKey = " + iKey.ToString() + " OR ";
                }
                m_strSql += "PAWedgeKey = " + arKeys[arKeys.Count - 1].ToString();
                if ((m_PAWedgeAdapter != null) && (m_PAWedgeConnection != null))
                {
                    m_PAWedgeAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_PAWedgeConnection);
                    dt = this.FillDataTable(m_PAWedgeAdapter);
                }
                ClosePAWedgeConnection();
            }
            return dt;
        }

        #endregion MIPA Support

        #region Read Binary File
        /// <summary>
        /// Loads every reading table of one survey into m_htReadingDatasets, along with the probes
        /// it uses and, for host devices, its PA probes and wedges. On any exception the map is
        /// emptied and false is returned.
        /// </summary>
        public bool ReadAllSurveyReadings(string strSurvey)
        {
            bool bRet = true;

            // The schema is loaded only if no reading tables are known yet.
            InitializeReadingTables(false);

            ArrayList arTables = new ArrayList();
            m_htReadingDatasets = new Hashtable();
            // The version is stored at the top level here and again inside the per-table map.
            m_htReadingDatasets.Add("DatabaseVersion", m_strDatabaseVersion);

            // The progress maximum is the number of reading tables plus the fixed steps; other
            // device types get two more steps for the PA probe and wedge lookups.
            int iMaximum = m_eDeviceType != DeviceType.device_epochxt ? 4 : 2;
            iMaximum += m_arRdgTables.Count;
            // The progress form is replaced by one sized to the steps of this read.
            frm = new frmProgress(iMaximum);

            try
            {
                int iValue = 0;
                UpdateProgressBar("Reading File: " + strSurvey, "Reading File IDs ...", iValue, iMaximum);
                
                m_strtable = "parameter";
                // The parameter table is included when it can be read; failures are ignored, and
                // reading goes on without it.
                OpenParameterConnection();
                try
                {
                    if (m_ParameterConnection != null)
                    {
                        m_htReadingDatasets.Add("parameter", FillDataSet("SELECT * FROM parameter", DeviceDatabase.Parameters));
                    }
                }
                catch { }
                CloseParameterConnection();

                // READINGS KEYED TABLE - DATAPOINTIDS OF FILE
                UpdateProgressBar("Reading File: " + strSurvey, "Reading File IDs ...", ++iValue, iMaximum);
                // The survey name comes as SendRequest passed it, upper-cased. An unknown name
                // gives -1, and the queries below run and return no rows.
                int iSurveyKey = GetSurveyKey(strSurvey);
                // Readings are listed in AfterReadingKey order, with Inserted descending breaking
                // ties.
                m_htReadingDatasets.Add("ReadingSurvey", GetReadingDataSet(iSurveyKey, ReadingKeyOrder.AfterReadingKey));
                UpdateProgressBar("Reading File: " + strSurvey, "Reading File IDs ...", ++iValue, iMaximum);
                DateTime dtfgs = DateTime.Now;
                TimeSpan tsfgs = new TimeSpan(dtfgs.Hour, dtfgs.Minute, dtfgs.Second);
                
                // READINGS TABLES
                Hashtable htReading = new Hashtable();
                foreach (string strTable in m_arRdgTables)
                {
                    m_strtable = strTable;
                    UpdateProgressBar("Reading " + strTable + " Data ...", "Reading File IDs ...", ++iValue, iMaximum);
                    // For example, for DGSSetup and survey 12 this builds "SELECT DGSSetup.* FROM
                    // Survey INNER JOIN Reading ... WHERE (Survey.SurveyKey = 12)"; each result
                    // table is named after its table.
                    m_strSql = "SELECT " + strTable + ".* ";
                    m_strSql += "FROM Survey INNER JOIN ";
                    m_strSql += "Reading ON Survey.SurveyKey = Reading.SurveyKey INNER JOIN ";
                    m_strSql += strTable + " ON Reading.ReadingKey = " + strTable + ".ReadingKey ";
                    m_strSql += "WHERE (Survey.SurveyKey = " + iSurveyKey.ToString() + ")";
                    // A failed fill stores null under that table's name.
                    htReading.Add(strTable, this.FillDataTable(m_strSql, DeviceDatabase.Datalogger));
                    arTables.Add(strTable);
                }

                // PROBE TABLES
                int iProbeCount = 0;
                // This leaves the custom probe query in m_strSql and changes m_strtable to STATUS
                // or DGSSetup.
                this.SetDGSCustomProbeSqlCheck(iSurveyKey);
                // Before the check, m_strSql holds the last reading-table query, so it is never
                // empty here.
                if (m_strSql != "")
                {
                    ArrayList arProbeKeys = new ArrayList();
                    // FillDataSet throws on failure, which sends the whole read to the catch
                    // below.
                    DataSet dsProbeTables = FillDataSet(m_strSql, DeviceDatabase.Datalogger);
                    if (dsProbeTables != null)
                    {
                        int iRows = dsProbeTables.Tables[0].Rows.Count;
                        int iOldProbeKey = -1;
                        DataTable dt = dsProbeTables.Tables[0];

                        for (int i = 0; i < iRows; i++)
                        {
                            DataRow drProbeTables = dt.Rows[i];
                            int iProbeKey = Convert.ToInt32(drProbeTables["ProbeKey"].ToString());
                            
                            // Each distinct probe key is stored once, as "Probe0", "Probe1" and so
                            // on, with the total in "ProbeCount".
                            if (!arProbeKeys.Contains(iProbeKey))
                            {
                                // Each distinct probe key opens and closes the Probe database
                                // once.
                                DataTable dtProbe = GetProbeTable(iProbeKey);
                                htReading.Add("Probe" + iProbeCount.ToString(), dtProbe);
                                iOldProbeKey = iProbeKey;
                                arProbeKeys.Add(iProbeKey);
                                iProbeCount++;
                            }
                        }
                    }
                }

                // ProbeCount tells readers how many Probe entries, Probe0 up to ProbeCount-1,
                // exist.
                htReading.Add("ProbeCount", iProbeCount);
                htReading.Add("DatabaseVersion", m_strDatabaseVersion);
                htReading.Add("OemType", m_iOem);
                
                // CHECK FOR MIPA PROBES IN READING TABLE
                switch (m_eDeviceType)
                {
                    case DeviceType.device_host640:
                    case DeviceType.device_host1280:
                    case DeviceType.device_host3280:
                        ArrayList arPAProbeKeys = new ArrayList();
                        ArrayList arPAWedgeKeys = new ArrayList();
                        // Host devices must have a HostSettings reading table; without one this
                        // cast returns null and the whole read fails.
                        DataTable dtSettings = (DataTable)htReading["HostSettings"];
                        // Each settings row may name a PA probe and a PA wedge; the distinct keys
                        // are gathered for two batched lookups.
                        foreach (DataRow dr in dtSettings.Rows)
                        {
                            int iPa = Convert.ToInt32(dr["PAProbeKey"]);
                            // Keys of 0 or less mean no PA probe or wedge is assigned and are
                            // ignored.
                            if (!arPAProbeKeys.Contains(iPa) && (iPa > 0))
                            {
                                arPAProbeKeys.Add(iPa);
                            }
                            int iPaWedge = Convert.ToInt32(dr["PAWedgeKey"]);
                            if (!arPAWedgeKeys.Contains(iPaWedge) && (iPaWedge > 0))
                            {
                                arPAWedgeKeys.Add(iPaWedge);
                            }
                        }

                        // These two lookups leave the progress value where it is.
                        DataTable dtPAProbes = GetPAProbeTable(arPAProbeKeys);
                        UpdateProgressBar("Reading File: " + strSurvey, "Reading File IDs ...", iValue, iMaximum);

                        DataTable dtPAWedges = GetPAWedgeTable(arPAWedgeKeys);
                        UpdateProgressBar("Reading File: " + strSurvey, "Reading File IDs ...", iValue, iMaximum);

                        htReading.Add("PAProbe", dtPAProbes);
                        htReading.Add("PAWedge", dtPAWedges);
                        break;
                }

                // The same per-table map is stored under the survey key text and under "Readings".
                m_htReadingDatasets.Add(iSurveyKey.ToString(), htReading);
                m_htReadingDatasets.Add("Readings", htReading);
                m_htReadingDatasets.Add("OemType", m_iOem);
                // The list of tables actually queried, in schema order.
                m_htReadingDatasets.Add("ReadingTableArray", arTables);
                UpdateProgressBar("", "", ++iValue, iMaximum);
                DateTime dte = DateTime.Now;
               
                Application.DoEvents();

                DateTime dtes = DateTime.Now;
                TimeSpan tses = new TimeSpan(dtes.Hour, dtes.Minute, dtes.Second);
                TimeSpan tsee = tses - tsfgs; // Elapsed time
            }
            catch (Exception e)
            {
                m_ceError = CEAdapterError.ERROR_READING_FILE;
                m_strError = e.Message;
                // On failure the whole map is replaced, so RxHtBuffer returns no partial data.
                m_htReadingDatasets = new Hashtable();
                bRet = false;
            }

            // The -1, -1 arguments hide the progress form, which happens on both success and
            // failure.
            UpdateProgressBar("", "", -1, -1);
            return bRet;
        }

        public bool DeleteSurveyReadings(int iSurveyKey)
        {
            bool bSuccess = false;
            try
            {
                // Only Reading rows are deleted here. It returns false when the survey had no
                // readings, even though the delete ran.
                SqlCeCommand cmd = new SqlCeCommand("DELETE FROM Reading WHERE SurveyKey = " + iSurveyKey.ToString(), m_DataloggerConnection);
                int iRows = cmd.ExecuteNonQuery();
                bSuccess = iRows > 0;
            }
            catch { bSuccess = false; }
            return bSuccess;
        }

        public int GetReadingCount(int iSurveyKey)
        {
            string strSql = "";
            // Versions 1.0 and 1.1 count through STATUS, and all others through Settings; a
            // reading without a row in that table is not counted.
            switch (m_cDatabaseVersion.Major)
            {
                case 1:
                    switch (m_cDatabaseVersion.Minor)
                    {
                        case 0:
                        case 1:
                            m_strtable = "STATUS";
                            strSql =  "SELECT COUNT(STATUS.ReadingKey) FROM Reading INNER JOIN ";
                            strSql += "STATUS ON Reading.ReadingKey = STATUS.ReadingKey ";
                            strSql += "WHERE (Reading.SurveyKey = " + iSurveyKey.ToString() + ")";
                            break;
                        case 2:
                        default:
                            m_strtable = "Settings";
                            strSql = "SELECT COUNT(Settings.ReadingKey) FROM Reading INNER JOIN ";
                            strSql += "Settings ON Reading.ReadingKey = Settings.ReadingKey ";
                            strSql += "WHERE (Reading.SurveyKey = " + iSurveyKey.ToString() + ")";
                            break;
                    }
                    break;
                default:
                    m_strtable = "Settings";
                    strSql = "SELECT COUNT(Settings.ReadingKey) FROM Reading INNER JOIN ";
                    strSql += "Settings ON Reading.ReadingKey = Settings.ReadingKey ";
                    strSql += "WHERE (Reading.SurveyKey = " + iSurveyKey.ToString() + ")";
                    break;
            }
            
            // This uses the Datalogger adapter and connection directly, so both must be open, and
            // the adapter's select command is replaced.
            m_DataloggerAdapter.SelectCommand = new SqlCeCommand(strSql, m_DataloggerConnection);
            // A null scalar gives 0 readings; GetDeviceDirectory relies on this for surveys that
            // have no readings.
            object obj = m_DataloggerAdapter.SelectCommand.ExecuteScalar();
            return obj != null ? Convert.ToInt32(obj) : 0;
        }

        public bool DeleteReadings(string strSurvey)
        {
            int iRows = -1;
            // An unknown name gives key -1; the delete then removes nothing, and true is still
            // returned because zero rows is above -1.
            int iKey = GetSurveyKey(strSurvey);
            try
            {
                m_strtable = "Reading";
                string strSql = string.Format("DELETE FROM Reading WHERE SurveyKey = {0}", iKey);
                m_DataloggerAdapter.DeleteCommand = new SqlCeCommand(strSql, m_DataloggerConnection);
                iRows = m_DataloggerAdapter.DeleteCommand.ExecuteNonQuery();
            }
            catch { }
            return iRows > -1 ? true : false;
        }

        public DataSet GetReadingDataSet(int iSurveyKey, ReadingKeyOrder eOrder)
        {
            m_strtable = "Reading";
            string strSql = string.Format("SELECT * FROM Reading WHERE SurveyKey = {0}", iSurveyKey);

            // Order values other than these two add no ORDER BY clause.
            switch (eOrder)
            {
                case ReadingKeyOrder.ReadingKey:
                    strSql += " ORDER BY Reading.ReadingKey, Inserted DESC";
                    break;
                case ReadingKeyOrder.AfterReadingKey:
                    strSql += " ORDER BY Reading.AfterReadingKey, Inserted DESC";
                    break;
            }

            return FillDataSet(strSql, DeviceDatabase.Datalogger);

        }

        public DataTable GetReadingTable(int iSurveyKey, ReadingKeyOrder eOrder)
        {
            DataSet ds = GetReadingDataSet(iSurveyKey, eOrder);
            // FillDataSet throws rather than returning null, so ds is never null here.
            return ds.Tables[0];
        }

        public int GetSurveyKey(string strSurvey)
        {
            int iKey = -1;

            try
            {
                m_strtable = "Survey";
                // The name must match exactly; if several surveys share a name, the first row
                // returned gives the key.
                m_strSql = string.Format("SELECT * FROM Survey WHERE SurveyName = '{0}'", EscapeSqlLiteral(strSurvey));
                DataSet ds = FillDataSet(m_strSql, DeviceDatabase.Datalogger);

                if (ds.Tables.Count > 0)
                {
                    DataTable dt = ds.Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        DataRow dr = dt.Rows[0];
                        iKey = Convert.ToInt32(dr["SurveyKey"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                m_ceError = CEAdapterError.ERROR_READING_FILE;
                m_strError = e.Message;
            }

            return iKey;
        }

        public DataSet GetSurveyCriteriaTable(string strSurvey)
        {
            DataSet ds = null;

            try
            {
                int iKey = GetSurveyKey(strSurvey);

                // The RIGHT JOIN returns the survey row even when it has no Criteria row.
                m_strSql = "SELECT Criteria.*, Survey.* FROM Criteria RIGHT JOIN Survey ON ";
                m_strSql += "Criteria.SurveyKey = Survey.SurveyKey WHERE (((Survey.SurveyKey)= ";
                m_strSql += iKey.ToString();
                m_strSql += " ))";
                m_DataloggerAdapter.SelectCommand = new SqlCeCommand(m_strSql, m_DataloggerConnection);

                // GetSurveyKey has just set m_strtable to Survey, so the result set and its table
                // are named Survey.
                ds = FillDataSet(m_DataloggerAdapter);
            }
            catch (Exception e)
            {
                m_ceError = CEAdapterError.ERROR_READING_FILE;
                m_strError = e.Message;
            }

            return ds;
        }

        private bool DeleteFile(string strSurvey)
        {
            bool bSuccess = false;
            try
            {
                int iKey = GetSurveyKey(strSurvey);
                // A name that is not found gives -1, which must not reach the delete-all branch.
                bSuccess = iKey > 0 && DeleteSurveyCriteria(iKey);
            }
            catch
            {
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Deletes one survey and its first criteria row, or with a key of 0 or less every criteria
        /// row. It returns whether the last DELETE that ran affected any row.
        /// </summary>
        private bool DeleteSurveyCriteria(int iSurveyKey)
        {
            int iRows = 0;
            bool bSuccess = true;
            try
            {
                SqlCeCommand cmd;
                if (iSurveyKey > 0)
                {
                    // A survey without criteria gives -1; the criteria and point deletes then
                    // match nothing, and the Survey row is still deleted.
                    int iKey = GetCriteriaKey(iSurveyKey);
                    // Custom and elevation points are cleared explicitly only for a Default.sdf
                    // database; for other databases only Criteria and Survey are deleted here.
                    if (m_DataloggerConnection.Database.IndexOf("Default.sdf") > -1)
                    {
                        cmd = new SqlCeCommand("DELETE FROM CustomPoints WHERE CriteriaKey = " + iKey.ToString(), m_DataloggerConnection);
                        cmd.Prepare();
                        cmd.ExecuteNonQuery();

                        cmd = new SqlCeCommand("DELETE FROM ElevationPoints WHERE CriteriaKey = " + iKey.ToString(), m_DataloggerConnection);
                        cmd.Prepare();
                        cmd.ExecuteNonQuery();
                    }

                    // Only the first criteria row of the survey is deleted, since GetCriteriaKey
                    // reads Rows[0].
                    cmd = new SqlCeCommand("DELETE FROM Criteria WHERE CriteriaKey = " + iKey.ToString(), m_DataloggerConnection);
                    cmd.Prepare();
                    iRows = cmd.ExecuteNonQuery();

                    cmd = new SqlCeCommand("DELETE FROM Survey WHERE SurveyKey = " + iSurveyKey.ToString(), m_DataloggerConnection);
                    cmd.Prepare();
                    iRows = cmd.ExecuteNonQuery();
                }
                else
                {
                    // An exact name match is used here while the other branches use IndexOf, so a
                    // full path ending in Default.sdf does not pass this test.
                    if (m_DataloggerConnection.Database == "Default.sdf")
                    {
                        cmd = new SqlCeCommand("DELETE FROM CustomPoints", m_DataloggerConnection);
                        cmd.Prepare();
                        cmd.ExecuteNonQuery();

                        cmd = new SqlCeCommand("DELETE FROM ElevationPoints", m_DataloggerConnection);
                        cmd.Prepare();
                        cmd.ExecuteNonQuery();
                    }

                    cmd = new SqlCeCommand("DELETE FROM Criteria", m_DataloggerConnection);
                    cmd.Prepare();
                    iRows = cmd.ExecuteNonQuery();

                    // Without a key the Survey table is emptied only for Default.sdf; other
                    // databases keep their survey rows.
                    if (m_DataloggerConnection.Database.IndexOf("Default.sdf") > -1)
                    {
                        cmd = new SqlCeCommand("DELETE FROM Survey", m_DataloggerConnection);
                        cmd.Prepare();
                        iRows = cmd.ExecuteNonQuery();
                    }
                }

                // The result reflects only the last DELETE that ran, which is the Survey delete
                // when a key was given.
                bSuccess = iRows > 0;
            }
            catch (Exception e)
            {
                m_ceError = CEAdapterError.ERROR_DELETING_FILE;
                m_strError = e.Message;
                bSuccess = false;
            }
            return bSuccess;
        }

        /// <summary>
        /// Chains the name to key lookup with the criteria lookup; an unknown name gives -1 twice
        /// over.
        /// </summary>
        public int GetCriteriaKey(string strSurvey)
        {
            int iSurveyKey = GetSurveyKey(strSurvey);
            return GetCriteriaKey(iSurveyKey);
        }

        public int GetCriteriaKey(int iSurveyKey)
        {
            int iKey = -1;
            try
            {
                m_strtable = "Criteria";
                // Returns the first criteria row's key, or -1 when the survey has none or the
                // query fails.
                SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM Criteria WHERE SurveyKey = " + iSurveyKey.ToString(), m_DataloggerConnection);
                cmd.Prepare();
                m_DataloggerAdapter.SelectCommand = cmd;
                DataTable dt = FillDataTable(m_DataloggerAdapter);

                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    iKey = Convert.ToInt32(dr["CriteriaKey"].ToString());
                }
            }
            catch
            {
                iKey = -1;
            }
            return iKey;
        }

        public bool ReadSurvey(string strSurvey)
        {
            // The current time is turned into text here and parsed back in the twelve-hour check,
            // both in the current culture.
            return ReadSurvey(strSurvey, DateTime.Now.ToString());
        }

        public bool ReadSurvey(string strSurvey, string strDateTime)
        {
            string[] arSurveyName = new string[2];

            DateTime dtg = DateTime.Now;
            // The map is replaced at the start, so a failed read leaves only the entries added
            // before the failure.
            m_htSurveyDatasets = new Hashtable();
            int iCriteriaKey = 0;
            bool bRet = true;

            try
            {
                // An empty version means ReadDatabaseVersion has not run yet. It closes the
                // Datalogger connection when it finishes, so the connection is reopened here.
                if (m_strDatabaseVersion == "")
                {
                    // ReadDatabaseVersion also caches the OEM type used by the check below.
                    ReadDatabaseVersion();
                    OpenDataloggerConnection();
                }

                m_htSurveyDatasets.Add("DatabaseVersion", m_strDatabaseVersion);

                // GET SurveyKey
                int iKey = GetSurveyKey(strSurvey);

                // READ FILE - IF FILE EXIST
                if (iKey > 0)
                {
                    // GET SURVEY TABLE
                    m_strtable = "Survey";
                    m_strSql = string.Format("SELECT * FROM Survey WHERE SurveyKey = {0}", iKey);
                    // FillDataSet throws on failure, so a bad query ends in the catch with
                    // ERROR_READING_FILE.
                    DataSet dsSurvey = FillDataSet(m_strSql, DeviceDatabase.Datalogger);
                    m_htSurveyDatasets.Add("Survey", dsSurvey);

                    // With OEM type 2, a file saved 12 or more hours before strDateTime is
                    // refused. For example, saved 08:00 and read 20:00 the same day gives exactly
                    // 12 hours, which is denied.
                    if (m_iOem == 2)
                    {
                        // strDateTime must be text that DateTime.Parse accepts; anything else goes
                        // to the catch.
                        dtg = DateTime.Parse(strDateTime);
                        DateTime dtSave = DateTime.Now;
                        if (dsSurvey != null)
                        {
                            DataTable dtMainTable = dsSurvey.Tables[0];
                            if (dtMainTable.Rows.Count > 0)
                            {
                                DataRow dr = dtMainTable.Rows[0];
                                // SurveyDate must hold a DateTime. With no survey row, dtSave
                                // stays at the current time, and the check passes.
                                dtSave = (DateTime)dr["SurveyDate"];
                            }
                        }

                        // A save date later than strDateTime gives a negative span, which is
                        // allowed.
                        TimeSpan dt = dtg - dtSave;
                        if (dt.TotalHours >= 12)
                        {
                            m_ceError = CEAdapterError.ERROR_FILE_OVER_12HOURS;
                            m_strError = "Error: The File is Over 12 Hours Old - Access is Denied ...";
                            bRet = false;
                        }
                    }

                    if (bRet)
                    {
                        m_strtable = "Criteria";
                        m_strSql = string.Format("SELECT * FROM Criteria WHERE SurveyKey = {0}", iKey);
                        DataSet dsCriteria = FillDataSet(m_strSql, DeviceDatabase.Datalogger);
                        if (dsCriteria != null)
                        {
                            DataTable dtMainTable = dsCriteria.Tables[0];
                            if (dtMainTable.Rows.Count > 0)
                            {
                                DataRow dr = dtMainTable.Rows[0];
                                // Without a criteria row the key stays 0, and the point queries
                                // below look for CriteriaKey 0.
                                iCriteriaKey = Convert.ToInt32(dr["CriteriaKey"].ToString());
                            }
                        }
                        m_htSurveyDatasets.Add("Criteria", dsCriteria);

                        m_strtable = "CustomPoints";
                        m_strSql = string.Format("SELECT * FROM CustomPoints WHERE CriteriaKey = {0}", iCriteriaKey);
                        m_htSurveyDatasets.Add(m_strtable, FillDataSet(m_strSql, DeviceDatabase.Datalogger));

                        m_strtable = "ElevationPoints";
                        m_strSql = string.Format("SELECT * FROM ElevationPoints WHERE CriteriaKey = {0}", iCriteriaKey);
                        m_htSurveyDatasets.Add(m_strtable, FillDataSet(m_strSql, DeviceDatabase.Datalogger));

                        m_strtable = "Reading";
                        m_strSql = string.Format("SELECT * FROM Reading WHERE SurveyKey = {0} ", iKey);
                        // Readings are sorted the same way as in ReadAllSurveyReadings, so the two
                        // reads line up.
                        m_strSql += " ORDER BY Reading.AfterReadingKey, Inserted DESC";
                        m_htSurveyDatasets.Add(m_strtable, FillDataSet(m_strSql, DeviceDatabase.Datalogger));

                        bRet = true;
                    }
                }
                else
                {
                    m_ceError = CEAdapterError.ERROR_READING_FILE;
                    m_strError = "Error Reading File ...";
                    bRet = false;
                }
            }
            catch
            {
                m_ceError = CEAdapterError.ERROR_READING_FILE;
                m_strError = "Error Reading File ...";
                bRet = false;
            }

            return bRet;
        }

        public bool OverWriteSurveyFile(Hashtable htFile)
        {
            m_htFile = htFile;
            DateTime dtg = DateTime.Now;
            bool bRet = true;
            try
            {
                // Overwrite is done only when the OEM type is 2. For any other OEM, or when
                // "OverwriteFile" is missing, nothing is written and true is still returned.
                if (m_iOem == 2)
                {
                    if (htFile.ContainsKey("OverwriteFile"))
                    {
                        string strSurveyName = htFile["OverwriteFile"].ToString();
                        DataTable dtSurveyCriteria = null;
                        DataTable dtSurveyCustomPoints = null;
                        DataTable dtSurveyElevationPoints = null;
                        // The option check runs before the criteria tables are chosen; every name
                        // in m_arOptionTables must be a key of htFile.
                        bool bOptions = ReadingsUseOptions(htFile);

                        if (htFile.ContainsKey("SurveyCriteria"))
                        {
                            dtSurveyCriteria = (DataTable)htFile["SurveyCriteria"];
                            dtSurveyCustomPoints = (DataTable)htFile["SurveyCustomPoints"];
                            dtSurveyElevationPoints = (DataTable)htFile["SurveyElevationPoints"];
                        }
                        else
                        {
                            dtSurveyCriteria = (DataTable)htFile["Criteria"];
                            dtSurveyCustomPoints = (DataTable)htFile["CustomPoints"];
                            dtSurveyElevationPoints = (DataTable)htFile["ElevationPoints"];
                        }
                        
                        DataRow dr = dtSurveyCriteria.Rows[0];
                        // CriteriaTypeKey is cast to ID_TYPE; the literal 0 in the test below is
                        // compared as an ID_TYPE value.
                        ID_TYPE idType = (ID_TYPE)Convert.ToInt32(dr["CriteriaTypeKey"].ToString());
                        string strStart = dr["StartPointID"].ToString().Trim();

                        // An overwrite is accepted only for an ID type of 0 or CAL whose first
                        // point is "001" and whose readings carry no option-table data; anything
                        // else is reported as not compatible.
                        if (((idType == 0) || (idType == ID_TYPE.CAL)) && (strStart == "001") && bOptions == false)
                        {
                            // Existing readings are deleted first and the survey row is then
                            // updated in place, so the SurveyKey is kept and the readings are
                            // written again under it.
                            DeleteReadings(strSurveyName);
                            // GageDate must be a boxed DateTime; without it the survey date
                            // becomes the current time.
                            if (htFile.ContainsKey("GageDate"))
                            {
                                dtg = (DateTime)htFile["GageDate"];
                            }

                            // UpdateSurveyTable returns the key found under the overwrite name. A
                            // name not found gives -1, which leads to criteria key -1 and a false
                            // result.
                            int iKey = UpdateSurveyTable(strSurveyName, dtg, (DataTable)htFile["Survey"]);
                            int iResult1 = 0;
                            int iResult2 = 0;
                            int iCriteriaKey = UpdateCriteriaTable(iKey, dtSurveyCriteria);
                            if (iCriteriaKey > 0)
                            {
                                // Only the criteria key and the readings result decide success;
                                // the point results are not checked.
                                iResult1 = UpdateCustomPointsTable(iCriteriaKey, dtSurveyCustomPoints);
                                iResult1 = UpdateElevationPointsTable(iCriteriaKey, dtSurveyElevationPoints);
                                // New readings are written under the same SurveyKey, after
                                // DeleteReadings has removed the old ones.
                                iResult2 = WriteSurveyReadingTables(htFile, iKey);
                            }
                            // No rollback follows a failure here; the old readings were already
                            // deleted above.
                            bRet = (iCriteriaKey > 0) && (iResult2 >= 0);

                        }
                        else
                        {
                            bRet = false;
                            m_ceError = CEAdapterError.ERROR_FILE_NOT_COMPATIBLE;
                            m_strError = "Error - File Not Compatible with OEM Version ... ";
                        }
                    }
                }
            }
            catch
            {
                bRet = false;
                m_ceError = CEAdapterError.ERROR_WRITING_FILE;
                m_strError = "Error OverWriting File ... ";
            }
            return bRet;
        }

        private bool ReadingsUseOptions(Hashtable htFile)
        {
            m_htFile = htFile;
            bool bResult = false;

            // The first option table with rows ends the search.
            foreach (string str in m_arOptionTables)
            {
                // Each option table name must be present in htFile; a missing entry gives null and
                // the Rows access throws.
                DataTable dt = (DataTable)htFile[str];
                if (dt.Rows.Count > 0)
                {
                    bResult = true;
                    break;
                }
            }

            return bResult;
        }

        public bool WriteSurveyFile(Hashtable htFile)
        {
            m_htFile = htFile;
            DateTime dtg = DateTime.Now;
            bool bRet = true;
            try
            {
                // A missing Survey entry passes null, and WriteSurveyTable then returns -1 without
                // an error code of its own.
                int iKey = WriteSurveyTable((DataTable)htFile["Survey"]);
                if (iKey > 0)
                {
                    // These start at -1, so a failed criteria insert leaves iResult2 at -1, and
                    // the survey row just added is deleted below.
                    int iResult1 = -1;
                    int iCriteriaKey = -1;
                    int iResult2 = -1;
                    // Files that contain "SurveyCriteria" hold their criteria under the Survey
                    // prefixed keys; older files use the plain table names.
                    if (htFile.ContainsKey("SurveyCriteria"))
                    {
                        iCriteriaKey = WriteCriteriaTable(iKey, (DataTable)htFile["SurveyCriteria"]);
                        if (iCriteriaKey > 0)
                        {
                            iResult1 = WriteCustomPointsTable(iCriteriaKey, (DataTable)htFile["SurveyCustomPoints"]);
                            // The first result is overwritten, and the point counts are not
                            // checked.
                            iResult1 = WriteElevationPointsTable(iCriteriaKey, (DataTable)htFile["SurveyElevationPoints"]);
                            iResult2 = WriteSurveyReadingTables(htFile, iKey);
                        }
                    }
                    else
                    {
                        iCriteriaKey = WriteCriteriaTable(iKey, (DataTable)htFile["Criteria"]);
                        if (iCriteriaKey > 0)
                        {
                            iResult1 = WriteCustomPointsTable(iCriteriaKey, (DataTable)htFile["CustomPoints"]);
                            iResult1 = WriteElevationPointsTable(iCriteriaKey, (DataTable)htFile["ElevationPoints"]);
                            iResult2 = WriteSurveyReadingTables(htFile, iKey);
                        }
                    }

                    // A negative result means the readings step returned -1 (for example, when
                    // probe naming was cancelled), so the survey and criteria just inserted are
                    // deleted.
                    if (iResult2 < 0)
                    {
                        // ROLLBACK DUE TO PROBLEM SAVING READINGS
                        DeleteSurveyCriteria(iKey);
                        bRet = false;
                    }
                }
                else
                {
                    bRet = false;
                    // A code already set, such as ERROR_OEM_TYPES_DO_NOT_MATCH, is kept. Otherwise
                    // the text is made from the code name, for example "ERROR WRITING FILE ...".
                    if (m_ceError == CEAdapterError.NONE)
                    {
                        m_ceError = CEAdapterError.ERROR_WRITING_FILE;
                        m_strError = m_ceError.ToString().Replace("_", " ") + " ...";
                    }
                }
            }
            catch
            {
                bRet = false;
                m_ceError = CEAdapterError.ERROR_WRITING_FILE;
                m_strError = "Error Writing File ... ";
            }
            return bRet;
        }

        /// <summary>
        /// Updates the survey row found under strSurvey in place and returns its existing key, or
        /// -1 when the name is not found.
        /// </summary>
        private int UpdateSurveyTable(string strSurvey, DateTime dtg, DataTable dtSurvey)
        {
            int iKey = -1;

            // The row is found by the old name, while the new name comes from the uploaded row, so
            // an overwrite can rename the survey.
            int iSurveyKey = GetSurveyKey(strSurvey);

            // UPDATE SURVEY RECORD             
            StringBuilder strData = new StringBuilder();
            SqlCeCommand cmd = new SqlCeCommand();
            DataRow dr = dtSurvey.Rows[0];

            switch (m_strDatabaseVersion)
            {
                case "":
                case "1.0.4.0":
                case "1.0.4.1":
                case "1.0.4.2":
                case "1.0.4.3":
                case "1.0.4.4":
                case "1.0.4.5":

                    strData.Append("UPDATE Survey SET ");
                    strData.Append("SurveyName=?, ");
                    strData.Append("SurveyDescription=?, ");
                    strData.Append("InspectorId=?, ");
                    strData.Append("SurveyDate=?, ");
                    strData.Append("LocNt=? ");
                    strData.Append("WHERE SurveyKey =?");

                    cmd = new SqlCeCommand(strData.ToString(), m_DataloggerConnection);
                    cmd.Prepare();
                    // SurveyName is limited to 8 characters, as in the insert.
                    cmd.Parameters.Add("@SurveyName", SqlDbType.NVarChar, 8, "SurveyName");
                    cmd.Parameters.Add("@SurveyDescription", SqlDbType.NVarChar, 32, "SurveyDescription");
                    cmd.Parameters.Add("@InspectorId", SqlDbType.NVarChar, 32, "InspectorId");
                    cmd.Parameters.Add("@SurveyDate", SqlDbType.DateTime, 10, "SurveyDate");
                    cmd.Parameters.Add("@LocNt", SqlDbType.NVarChar, 32, "LocNt");
                    cmd.Parameters.Add("@SurveyKey", SqlDbType.Int, 4, "SurveyKey");

                    m_DataloggerAdapter.UpdateCommand = cmd;
                    m_DataloggerAdapter.UpdateCommand.Parameters["@SurveyName"].Value = dr["SurveyName"];
                    m_DataloggerAdapter.UpdateCommand.Parameters["@SurveyDescription"].Value = dr["SurveyDescription"];
                    m_DataloggerAdapter.UpdateCommand.Parameters["@InspectorId"].Value = dr["InspectorId"];
                    // The date comes from dtg, not from the uploaded row.
                    m_DataloggerAdapter.UpdateCommand.Parameters["@SurveyDate"].Value = dtg;
                    m_DataloggerAdapter.UpdateCommand.Parameters["@LocNt"].Value = dr["LocNt"];
                    m_DataloggerAdapter.UpdateCommand.Parameters["@SurveyKey"].Value = iSurveyKey;
                    break;
                default:

                    strData.Append("UPDATE Survey SET ");
                    strData.Append("SurveyName=?, ");
                    strData.Append("SurveyDescription=?, ");
                    strData.Append("InspectorId=?, ");
                    strData.Append("SurveyDate=?, ");
                    strData.Append("LocNt=?, ");
                    strData.Append("Modified=? ");
                    strData.Append("WHERE SurveyKey =?");

                    cmd = new SqlCeCommand(strData.ToString(), m_DataloggerConnection);
                    cmd.Prepare();
                    cmd.Parameters.Add("@SurveyName", SqlDbType.NVarChar, 8, "SurveyName");
                    cmd.Parameters.Add("@SurveyDescription", SqlDbType.NVarChar, 32, "SurveyDescription");
                    cmd.Parameters.Add("@InspectorId", SqlDbType.NVarChar, 32, "InspectorId");
                    cmd.Parameters.Add("@SurveyDate", SqlDbType.DateTime, 10, "SurveyDate");
                    cmd.Parameters.Add("@LocNt", SqlDbType.NVarChar, 32, "LocNt");
                    cmd.Parameters.Add("@Modified", SqlDbType.Bit, 2, "Modified");
                    cmd.Parameters.Add("@SurveyKey", SqlDbType.Int, 4, "SurveyKey");

                    m_DataloggerAdapter.UpdateCommand = cmd;
                    m_DataloggerAdapter.UpdateCommand.Parameters["@SurveyName"].Value = dr["SurveyName"];
                    m_DataloggerAdapter.UpdateCommand.Parameters["@SurveyDescription"].Value = dr["SurveyDescription"];
                    m_DataloggerAdapter.UpdateCommand.Parameters["@InspectorId"].Value = dr["InspectorId"];
                    m_DataloggerAdapter.UpdateCommand.Parameters["@SurveyDate"].Value = dtg;
                    m_DataloggerAdapter.UpdateCommand.Parameters["@LocNt"].Value = dr["LocNt"];
                    m_DataloggerAdapter.UpdateCommand.Parameters["@Modified"].Value = true;
                    m_DataloggerAdapter.UpdateCommand.Parameters["@SurveyKey"].Value = iSurveyKey;

                    break;
            }

            iKey = m_DataloggerAdapter.UpdateCommand.ExecuteNonQuery();
            // The existing SurveyKey is returned and not the affected row count, so that the
            // criteria and readings can be written under the same key.
            return iSurveyKey;
        }

        /// <summary>
        /// Writes the uploaded readings and their child tables under iSurveyKey. It returns the
        /// number of tables handled, or -1 when probe naming was cancelled.
        /// </summary>
        private int WriteSurveyReadingTables(Hashtable htFile, int iSurveyKey)
        {
            int iRows = -1;
            int iKey = 0;
            // The Reading table must be present; its row order is the upload order used to chain
            // AfterReadingKey.
            DataTable dtReading = (DataTable)htFile["Reading"];
            InitializeReadingTables(false);
            frm = new frmProgress(m_arRdgTables.Count, dtReading.Rows.Count);

            UpdateProgressBar("Writing Survey", "Writing Survey", 0, m_arRdgTables.Count);

            // UPDATE ProbeSingleParameters TABLE IF NAMES ARE DIFFERENT
            DataTable dtProbes = (DataTable)htFile["ProbeSingleParameters"];
            // The upload must hold its custom probes under ProbeSingleParameters, each row with
            // the probe's name.
            Hashtable htProbeKeys = InsertReadingCustomProbes(dtProbes);

            // A null map means the probe naming dialog was cancelled, so no readings are written
            // and -1 is returned. The caller treats that as a failure and rolls back the survey.
            if (htProbeKeys != null)
            {
                Hashtable htReadingKeys = new Hashtable();
                // REPLACE THE READING KEYS SO THEY DONT CONFLICT WITH EXISTING READING KEYS
                Primeworks.DesktopSqlCe.SqlCeDatabase db = m_DataloggerConnection.SqlCeDatabase;
                db.LoadSchema();
                Primeworks.DesktopSqlCe.SqlCeTable table = db.Tables["Reading"];
                Primeworks.DesktopSqlCe.SqlCeRowset row = table.Open();

                // One Reading row is inserted per distinct DataPointID, so file rows that share a
                // point ID share one new Reading.
                ArrayList arUpdateKeys = new ArrayList();
                foreach (DataRow dr in dtReading.Rows)
                {
                    string strPointNum = dr["DataPointID"].ToString();
                    if (!arUpdateKeys.Contains(strPointNum))
                    {
                        row.PrepareRow();
                        // Every new row starts with AfterReadingKey 0; the chain is set by the
                        // update below.
                        row.SetValue("AfterReadingKey", (short)0);
                        row.SetValue("DataPointID", strPointNum);                        
                        row.SetValue("SurveyKey", iSurveyKey);
                        // The file's Inserted value is kept, which also decides the tie order
                        // within AfterReadingKey.
                        row.SetValue("Inserted", dr["Inserted"]);
                        row.Insert();
                        arUpdateKeys.Add(strPointNum);
                    }
                }
                row.Close();
                row.Dispose();

                // UNIQUE AFTERREADINGKEY GIVES THE oldReadingKey->newReadingKey MAP
                StringBuilder strData = new StringBuilder();
                strData.Append("UPDATE Reading SET AfterReadingKey=? WHERE ReadingKey =?");
                // The update command uses SmallInt for AfterReadingKey, matching the short values
                // set in the loop below.
                m_DataloggerAdapter.UpdateCommand = new SqlCeCommand(strData.ToString(), m_DataloggerConnection);
                m_DataloggerAdapter.UpdateCommand.Parameters.Add("@AfterReadingKey", SqlDbType.SmallInt, 2, "AfterReadingKey");
                m_DataloggerAdapter.UpdateCommand.Parameters.Add("@ReadingKey", SqlDbType.Int, 4, "ReadingKey");
                m_DataloggerAdapter.UpdateCommand.Prepare();

                // GET NEWLY ADDED RECORDS
                DataTable dtKeys = GetReadingTable(iSurveyKey, ReadingKeyOrder.ReadingKey);

                // ADD UNIQUE PRIMARY KEY
                DataColumn[] columns = new DataColumn[1];
                // DataPointID is made the primary key so each uploaded row can find its freshly
                // inserted Reading by point ID; a duplicate DataPointID among the new rows would
                // make this assignment throw.
                columns[0] = dtKeys.Columns["DataPointID"];
                // With DataPointID as primary key, Rows.Find can locate the new reading for each
                // uploaded row.
                dtKeys.PrimaryKey = columns;

                // UPDATE AFTERREADINGKEYS
                short iAfterReadingKey = 0;
                // Each reading's AfterReadingKey is the new ReadingKey of the reading before it in
                // upload order, with the first getting 0. For example, new keys 41, 42, 43 give
                // AfterReadingKey values 0, 41, 42.
                foreach (DataRow dr in dtReading.Rows)
                {
                    string strPointNum = dr["DataPointID"].ToString();
                    // Find cannot return null here, because every DataPointID was inserted above.
                    DataRow drUpdate = dtKeys.Rows.Find(strPointNum);
                    drUpdate["AfterReadingKey"] = iAfterReadingKey;
                    iKey = Convert.ToInt32(drUpdate["ReadingKey"].ToString());
                    // The key is narrowed to Int16 because AfterReadingKey is a SmallInt column,
                    // so a ReadingKey above 32767 makes Convert.ToInt16 throw an overflow.
                    iAfterReadingKey = Convert.ToInt16(drUpdate["ReadingKey"].ToString());
                    // This maps the file's old ReadingKey text to the new database key;
                    // WriteReadingTable uses it to rewrite ReadingKey in every child table row.
                    htReadingKeys.Add(dr["ReadingKey"].ToString(), iKey);
                }

                // The adapter's UpdateCommand prepared above is applied only to the rows whose
                // AfterReadingKey was changed in memory.
                m_DataloggerAdapter.Update(dtKeys);

                // ADD THE REST OF THE TABLES
                int iColCount = 0;
                // Tables are written in schema order. Each must sit in htFile under its own name;
                // a missing one is skipped while the progress step still advances.
                foreach (string strTable in m_arRdgTables)
                {
                    DataTable dt = (DataTable)htFile[strTable];

                    // HANDLE SITUATION WHERE DGS READ FILE OVER AN UNINITIALIZED INSTRUMENT
                    if ((strTable == "WaveForm") && (m_eDeviceType == DeviceType.device_epoch1000))
                    {
                        // The epoch1000 check lets a file that names the table "Waveform" supply
                        // the "WaveForm" table.
                        if (dt == null)
                            dt = (DataTable)htFile["Waveform"];
                    }

                    // DoEvents keeps the form responsive between tables.
                    Application.DoEvents();
                    if (dt != null)
                    {
                        // CHECK FOR PROBE UPDATES
                        if (strTable == "STATUS")
                        {
                            // STATUS rows refer to probes by the file's keys, and these are
                            // rewritten to the keys the custom probes received in this database
                            // before the rows are inserted.
                            if (htProbeKeys.Count > 0)
                            {
                                // Only probe keys found in the map are changed; keys of library
                                // probes that did not move keep their value.
                                foreach (DataRow dr in dt.Rows)
                                {
                                    int iTestKey = Convert.ToInt32(dr["ProbeKey"].ToString());
                                    if (htProbeKeys.ContainsKey(iTestKey))
                                    {
                                        dr["ProbeKey"] = Convert.ToInt32(htProbeKeys[iTestKey].ToString());
                                    }
                                }
                            }
                        }

                        // From minor version 2 on, the probe key is held in DGSSetup rather than
                        // STATUS, so that table is remapped as well.
                        if ((m_cDatabaseVersion.Minor >= 2) && (strTable == "DGSSetup"))
                        {
                            if (htProbeKeys.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    int iTestKey = Convert.ToInt32(dr["ProbeKey"].ToString());
                                    if (htProbeKeys.ContainsKey(iTestKey))
                                    {
                                        dr["ProbeKey"] = Convert.ToInt32(htProbeKeys[iTestKey].ToString());
                                    }
                                }
                            }
                        }

                        // WriteReadingTable rewrites ReadingKey in the uploaded rows themselves,
                        // so htFile's tables carry the new keys afterwards.
                        if (WriteReadingTable(dt, htReadingKeys))
                        {
                            UpdateProgressBar("Writing Survey Readings...", "Writing Survey", iColCount++, m_arRdgTables.Count);
                        }
                        else
                        {
                            // Writing stops at the first table that fails. iRows then counts only
                            // the tables written so far and is not negative, so the caller does
                            // not roll back.
                            break;
                        }
                    }
                    else
                    {
                        UpdateProgressBar("Writing Survey Readings...", "Writing Survey", iColCount++, m_arRdgTables.Count);
                    }
                }

                // The count includes tables skipped because they were missing from the upload.
                iRows = iColCount;
            }

            // The form is hidden on every path, the cancelled naming dialog included.
            frm.Hide();
            return iRows;
        }

        /// <param name="dataTable"></param>
        /// <param name="htRdgKey">Holds Existing Table Reading Key to Writing File Reading Key</param>
        private bool WriteReadingTable(DataTable dataTable, Hashtable htRdgKey)
        {
            bool bReturn = true;
            try
            {
                {
                    // The second progress bar is reset and sized for this table's rows.
                    frm.ProgressBar2Value = 0;
                    frm.ProgressBar2Maximum = dataTable.Rows.Count;
                }
                m_strtable = dataTable.TableName;

                // CREATE ROW BASED LOGIC
                Primeworks.DesktopSqlCe.SqlCeDatabase db = m_DataloggerConnection.SqlCeDatabase;
                db.LoadSchema();
                // The DataTable's name must be a table of the Datalogger database.
                Primeworks.DesktopSqlCe.SqlCeTable table = db.Tables[dataTable.TableName];
                Primeworks.DesktopSqlCe.SqlCeRowset row = table.Open();
                DataColumnCollection coll = dataTable.Columns;
                foreach (DataRow dr in dataTable.Rows)
                {
                    // Keys are matched as text, so the map's keys must be formatted the same way
                    // as this column.
                    string strKey = dr["ReadingKey"].ToString();
                    // Every row must have a ReadingKey present in the map, otherwise
                    // htRdgKey[strKey] is null and the ToString call throws. That exception fails
                    // the whole table.
                    int iNewKey = Convert.ToInt32(htRdgKey[strKey].ToString());
                    // The new key is written into the source row before it is copied, which
                    // changes the caller's table.
                    dr["ReadingKey"] = iNewKey;

                    // WRITE DATA
                    row.PrepareRow();
                    // Every column of the uploaded row is offered to the rowset; columns the
                    // target lacks are dropped below.
                    foreach (DataColumn col in coll)
                    {
                        string name = col.ColumnName;
                        
                        // WORKAROUND FOR EPOCHXT Waveform POINTS FIELD - POINTS FIELD WAS PREPENDED WITH '_'
                        string strField = name.StartsWith("_") ? name.Substring(1) : name;

                        // Columns that the target table does not have are skipped, which lets a
                        // file from a different schema revision still load.
                        if (row.Columns.Contains(strField))
                        {
                            row.SetValue(strField, dr[name]);
                        }
                    }
                    
                    // WRITE RECORD
                    row.Insert();
                }
                
                // An exception before this point leaves the rows already inserted for this table
                // in the database.
                row.Close();
                row.Dispose();
            }
            catch (Exception e)
            {
                m_ceError = CEAdapterError.ERROR_WRITING_FILE;
                // LastError receives the stack trace as well as the message.
                m_strError = e.Message+ e.StackTrace;
                bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Minor version 0 supports B-scan only from build 4 on with revision 10 or higher; every
        /// other minor version supports it.
        /// </summary>
        private bool IsBscanCompatible()
        {
            bool bResult = false;
            switch (m_cDatabaseVersion.Minor)
            {
                case 0:
                    switch (m_cDatabaseVersion.Build)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                            break;
                        default:
                            bResult = m_cDatabaseVersion.Revision >= 10;
                            break;
                    }
                    break;
                default:
                    bResult = true;
                    break;
            }
            return bResult;
        }

        private int WriteReading(DataRow dr, int iSurveyKey, int iAfterReadingKey)
        {
            int iRows = -1;
            m_strtable = "Reading";
            // The Datalogger pipe timeout is lowered to 500 ms and left at that value after this
            // call returns.
            m_DataloggerPipe.Timeout = 500;
            try
            {
                Primeworks.DesktopSqlCe.SqlCeDatabase db = m_DataloggerConnection.SqlCeDatabase;
                db.LoadSchema();
                Primeworks.DesktopSqlCe.SqlCeTable table = db.Tables["Reading"];
                Primeworks.DesktopSqlCe.SqlCeRowset row = table.Open();
                row.PrepareRow();
                // AfterReadingKey is narrowed to short here, so a value above 32767 does not fit
                // the cast.
                row.SetValue("AfterReadingKey", (short)iAfterReadingKey);
                row.SetValue("DataPointID", dr["DataPointID"].ToString());
                row.SetValue("SurveyKey", iSurveyKey);
                row.SetValue("Inserted", dr["Inserted"]);
                row.Insert();
                row.Close();
                row.Dispose();

                // @@IDENTITY gives the new ReadingKey, or -1 when the insert fails.
                m_DataloggerAdapter.SelectCommand = new SqlCeCommand("SELECT @@IDENTITY from Reading", m_DataloggerConnection);
                object obj = m_DataloggerAdapter.SelectCommand.ExecuteScalar();
                if (obj != null)
                {
                    iRows = int.Parse(obj.ToString());
                }
            }
            catch (SqlCeException e)
            {
                m_ceError = CEAdapterError.ERROR_WRITING_FILE;
                m_strError = e.Message;
            }
            return iRows;
        }

        private int WriteSurveyTable(DataTable dtSurvey)
        {
            // The current time is the date that OEM type 2 stamps on the new survey.
            return WriteSurveyTable(DateTime.Now, dtSurvey);
        }

        private int WriteSurveyTable(DateTime dtg, DataTable dtSurvey)
        {
            int iKey = -1;

            string strName = "";

            // A null table returns -1 without setting an error code.
            if (dtSurvey != null)
            {
                DataRow dr = dtSurvey.Rows[0];
                DataColumnCollection coll = dtSurvey.Columns;

                try
                {
                    // OemType must be numeric text; an empty value throws FormatException, which
                    // the catch reports as ERROR_WRITING_FILE.
                    int lOem = Convert.ToInt32(dr["OemType"].ToString());
                    m_strtable = "Survey";

                    StringBuilder strData = new StringBuilder();
                    SqlCeCommand cmd = null;
                    object obj = null;

                    // A survey is inserted only when the file's OEM type equals the instrument's.
                    // A mismatch sets ERROR_OEM_TYPES_DO_NOT_MATCH and returns -1.
                    if (m_iOem == lOem)
                    {
                        // The survey table revision decides which columns the insert names; REV_4
                        // uses a rowset instead of SQL.
                        SurveyTableRevision eRev = GetSurveyTableRevision();
                        switch (eRev)
                        {
                            case SurveyTableRevision.REV_1:
                                strData.Append("INSERT INTO Survey (SurveyName, SurveyDescription, ");
                                strData.Append("InspectorId, SurveyDate, EraseProtection, LocNt, ");
                                // Seven columns and seven ? marks; the parameters are filled below
                                // by matching column names.
                                strData.Append("LastSave) VALUES (?, ?, ?, ?, ?, ?, ?)");

                                cmd = new SqlCeCommand(strData.ToString(), m_DataloggerConnection);
                                cmd.Prepare();
                                cmd.Parameters.Add("@SurveyName", SqlDbType.NVarChar, 8, "SurveyName");
                                cmd.Parameters.Add("@SurveyDescription", SqlDbType.NVarChar, 32, "SurveyDescription");
                                cmd.Parameters.Add("@InspectorId", SqlDbType.NVarChar, 32, "InspectorId");
                                cmd.Parameters.Add("@SurveyDate", SqlDbType.DateTime, 10, "SurveyDate");
                                cmd.Parameters.Add("@EraseProtection", SqlDbType.Bit, 2, "EraseProtection");
                                cmd.Parameters.Add("@LocNt", SqlDbType.NVarChar, 32, "LocNt");
                                cmd.Parameters.Add("@LastSave", SqlDbType.Bit, 2, "LastSave");

                                m_DataloggerAdapter.InsertCommand = cmd;
                                strName = dr["SurveyName"].ToString();

                                foreach (DataColumn col in coll)
                                {
                                    string strCol = col.ColumnName;
                                    // Key columns are skipped so that identity values come from
                                    // the database and not from the file.
                                    if (strCol.IndexOf("Key") < 0)
                                    {
                                        string strLocCol = "@" + strCol;
                                        // Only file columns that have a parameter are set, and
                                        // parameters without a file column keep no value.
                                        if (m_DataloggerAdapter.InsertCommand.Parameters.Contains(strLocCol))
                                        {
                                            switch (strLocCol)
                                            {
                                                // With OEM type 2 the survey date is stamped with
                                                // dtg instead of the file's value; the 12-hour check
                                                // in ReadSurvey is measured from this date.
                                                case "@SurveyDate":
                                                    if (m_iOem == 2)
                                                    {
                                                        m_DataloggerAdapter.InsertCommand.Parameters[strLocCol].Value = dtg;
                                                        continue;
                                                    }
                                                    break;
                                            }
                                            m_DataloggerAdapter.InsertCommand.Parameters[strLocCol].Value = dr[strCol];
                                        }
                                    }
                                }
                                break;

                            case SurveyTableRevision.REV_2:

                                strData.Append("INSERT INTO Survey (SurveyName, SurveyDescription, ");
                                strData.Append("InspectorId, SurveyDate, EraseProtection, LocNt, LastSave, ");
                                strData.Append("Modified) VALUES (?, ?, ?, ?, ?, ?, ?, ?)");

                                cmd = new SqlCeCommand(strData.ToString(), m_DataloggerConnection);
                                cmd.Prepare();
                                cmd.Parameters.Add("@SurveyName", SqlDbType.NVarChar, 8, "SurveyName");
                                cmd.Parameters.Add("@SurveyDescription", SqlDbType.NVarChar, 32, "SurveyDescription");
                                cmd.Parameters.Add("@InspectorId", SqlDbType.NVarChar, 32, "InspectorId");
                                cmd.Parameters.Add("@SurveyDate", SqlDbType.DateTime, 10, "SurveyDate");
                                cmd.Parameters.Add("@EraseProtection", SqlDbType.Bit, 2, "EraseProtection");
                                cmd.Parameters.Add("@LocNt", SqlDbType.NVarChar, 32, "LocNt");
                                cmd.Parameters.Add("@LastSave", SqlDbType.Bit, 2, "LastSave");
                                cmd.Parameters.Add("@Modified", SqlDbType.Bit, 2, "Modified");

                                m_DataloggerAdapter.InsertCommand = cmd;

                                strName = dr["SurveyName"].ToString();

                                foreach (DataColumn col in coll)
                                {
                                    string strCol = col.ColumnName;

                                    if (strCol.IndexOf("Key") < 0)
                                    {
                                        string strLocCol = "@" + strCol;
                                        if (m_DataloggerAdapter.InsertCommand.Parameters.Contains(strLocCol))
                                        {
                                            switch (strLocCol)
                                            {
                                                case "@SurveyDate":
                                                    if (m_iOem == 2)
                                                    {
                                                        m_DataloggerAdapter.InsertCommand.Parameters[strLocCol].Value = dtg;
                                                        continue;
                                                    }
                                                    break;
                                                case "@Modified":
                                                    m_DataloggerAdapter.InsertCommand.Parameters[strLocCol].Value = true;
                                                    continue;
                                            }
                                            m_DataloggerAdapter.InsertCommand.Parameters[strLocCol].Value = dr[strCol];
                                        }
                                    }

                                }

                                // Modified is set to true whether or not the file has that column.
                                m_DataloggerAdapter.InsertCommand.Parameters["@Modified"].Value = true;
                                break;

                            case SurveyTableRevision.REV_3:
                                // The Waveform table comes from m_htFile, so WriteSurveyFile must
                                // store the upload before calling this.
                                DataTable dtWaveforms = (DataTable)m_htFile["Waveform"];
                                strData.Append("INSERT INTO Survey (SurveyName, SurveyDescription, ");
                                strData.Append("InspectorId, SurveyDate, EraseProtection, LocNt, LastSave, ");
                                strData.Append("Modified, Empty) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)");

                                cmd = new SqlCeCommand(strData.ToString(), m_DataloggerConnection);
                                cmd.Prepare();
                                cmd.Parameters.Add("@SurveyName", SqlDbType.NVarChar, 8, "SurveyName");
                                cmd.Parameters.Add("@SurveyDescription", SqlDbType.NVarChar, 32, "SurveyDescription");
                                cmd.Parameters.Add("@InspectorId", SqlDbType.NVarChar, 32, "InspectorId");
                                cmd.Parameters.Add("@SurveyDate", SqlDbType.DateTime, 10, "SurveyDate");
                                cmd.Parameters.Add("@EraseProtection", SqlDbType.Bit, 2, "EraseProtection");
                                cmd.Parameters.Add("@LocNt", SqlDbType.NVarChar, 32, "LocNt");
                                cmd.Parameters.Add("@LastSave", SqlDbType.Bit, 2, "LastSave");
                                cmd.Parameters.Add("@Modified", SqlDbType.Bit, 2, "Modified");
                                cmd.Parameters.Add("@Empty", SqlDbType.Bit, 2, "Empty");

                                m_DataloggerAdapter.InsertCommand = cmd;

                                strName = dr["SurveyName"].ToString();

                                foreach (DataColumn col in coll)
                                {
                                    string strCol = col.ColumnName;

                                    if (strCol.IndexOf("Key") < 0)
                                    {
                                        string strLocCol = "@" + strCol;
                                        if (m_DataloggerAdapter.InsertCommand.Parameters.Contains(strLocCol))
                                        {
                                            switch (strLocCol)
                                            {
                                                case "@SurveyDate":
                                                    if (m_iOem == 2)
                                                    {
                                                        m_DataloggerAdapter.InsertCommand.Parameters[strLocCol].Value = dtg;
                                                        continue;
                                                    }
                                                    break;
                                                case "@Modified":
                                                    m_DataloggerAdapter.InsertCommand.Parameters[strLocCol].Value = true;
                                                    continue;
                                                case "@Empty":
                                                    // An empty Empty flag is derived from the file: it
                                                    // is true when the Waveform table has no rows.
                                                    if (dr[strCol].ToString() == "")
                                                        m_DataloggerAdapter.InsertCommand.Parameters[strLocCol].Value = (dtWaveforms.Rows.Count == 0);
                                                    else
                                                        m_DataloggerAdapter.InsertCommand.Parameters[strLocCol].Value = dr[strCol];
                                                    continue;
                                            }
                                            m_DataloggerAdapter.InsertCommand.Parameters[strLocCol].Value = dr[strCol];
                                        }
                                    }

                                }

                                m_DataloggerAdapter.InsertCommand.Parameters["@Modified"].Value = true;
                                break;

                            case SurveyTableRevision.REV_4:
                                // The waveform table is named "Waveform" for the epochxt type and
                                // "WaveForm" for other types. In this branch the value is not
                                // read.
                                DataTable dtWaveform = (m_eDeviceType == DeviceType.device_epochxt) ? (DataTable)m_htFile["Waveform"] : (DataTable)m_htFile["WaveForm"];

                                Primeworks.DesktopSqlCe.SqlCeDatabase db = m_DataloggerConnection.SqlCeDatabase;
                                db.LoadSchema();
                                Primeworks.DesktopSqlCe.SqlCeTable table = db.Tables["Survey"];
                                // The rowset writes every Survey column present in both the file
                                // and the table, so REV_4 needs no fixed column list.
                                Primeworks.DesktopSqlCe.SqlCeRowset row = table.Open();
                                row.PrepareRow();

                                foreach (DataColumn col in coll)
                                {
                                    string strCol = col.ColumnName;
                                    if (strCol.IndexOf("Key") < 0)
                                    {
                                        string strLocCol = "@" + strCol;

                                        // Columns are matched by their plain name here, not with
                                        // the @ prefix used by the SQL revisions.
                                        if (row.Columns.Contains(strCol))
                                        {
                                            switch (strCol)
                                            {
                                                case "SurveyDate":
                                                    if (m_iOem == 2)
                                                    {
                                                        row.SetValue(strCol, dtg);
                                                        continue;
                                                    }
                                                    break;
                                                case "Modified":
                                                    row.SetValue(strCol, true);
                                                    continue;
                                                case "Empty":
                                                    // An empty Empty value is stored as 0 so the Bit
                                                    // column never receives an empty string.
                                                    if (dr[strCol].ToString() == "") dr[strCol] = 0;
                                                    row.SetValue(strCol, dr[strCol]);
                                                    continue;
                                                case "FileType":
                                                    // FileType goes through PanConvert.ToInt16 to become
                                                    // a short before it is stored.
                                                    short iFileType = ObtaLio.PanConvert.ToInt16(dr[strCol].ToString());
                                                    row.SetValue(strCol, iFileType);
                                                    continue;
                                            }
                                            row.SetValue(strCol, dr[strCol]);
                                        }
                                    }
                                }

                                row.Insert();
                                row.Close();
                                row.Dispose();
                                break;
                        }
                        
                        // @@IDENTITY on the same connection returns the SurveyKey just inserted,
                        // which keys the criteria and reading rows that follow.
                        m_DataloggerAdapter.SelectCommand = new SqlCeCommand("SELECT @@IDENTITY from Survey", m_DataloggerConnection);
                        // For the rowset insert of REV_4 the key is read from @@IDENTITY in the
                        // same way as after the SQL inserts.
                        obj = m_DataloggerAdapter.SelectCommand.ExecuteScalar();
                        if (obj != null)
                        {
                            iKey = int.Parse(obj.ToString());
                        }
                    }
                    else
                    {
                        // The error text is made from the code name with underscores replaced by
                        // spaces.
                        m_ceError = CEAdapterError.ERROR_OEM_TYPES_DO_NOT_MATCH;
                        m_strError = m_ceError.ToString().Replace("_", " ");
                    }


                }
                catch (Exception e)
                {
                    m_ceError = CEAdapterError.ERROR_WRITING_FILE;
                    m_strError = e.Message;
                }
            }
            return iKey;
        }

        private SurveyTableRevision GetSurveyTableRevision()
        {
            SurveyTableRevision eSTable = SurveyTableRevision.REV_1;

            switch (m_cDatabaseVersion.Major)
            {
                case 1:
                    switch (m_cDatabaseVersion.Minor)
                    {
                        case 0:
                        case 1:
                            switch (m_strDatabaseVersion)
                            {
                                // An empty version also has Major 0 in the parsed Version, so it
                                // reaches REV_1 through the outer switch.
                                case "":
                                case "1.0.4.0":
                                case "1.0.4.1":
                                case "1.0.4.2":
                                case "1.0.4.3":
                                case "1.0.4.4":
                                case "1.0.4.5":
                                    eSTable = SurveyTableRevision.REV_1;
                                    break;
                                default:
                                    eSTable = SurveyTableRevision.REV_2;
                                    break;
                            }
                            break;
                        default:
                            switch (m_strDatabaseVersion)
                            {
                                case "1.2.0.0":
                                    eSTable = SurveyTableRevision.REV_3;
                                    break;
                                default:
                                    eSTable = SurveyTableRevision.REV_4;
                                    break;
                            }
                            break;
                    }
                    break;
            }
            return eSTable;
        }

        #endregion Read Binary File

        #endregion GageViewXT Methods
    }
}
