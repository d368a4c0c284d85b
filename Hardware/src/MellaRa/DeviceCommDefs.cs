/*
 * Declares the enums shared by the device communication code: connection kinds, access types,
 * numeric product IDs, device tool commands and reading ID layouts.
 */
namespace MellaRa
{
    public enum DeviceCommType
    {
        /// <summary>
        /// UNKNOWN is 0, the default value of any unset DeviceCommType.
        /// </summary>
        UNKNOWN,
        RS232,
        USB,
        ASYNC
    }

    /// <summary>
    /// Access type handed to Device_Interface.Connect and Initialize.
    /// </summary>
    public enum ACC_TYPE
    {
        UNKNOWN
    }

    public enum DeviceID
    {
        /// <summary>
        /// Each value is a numeric product ID. EPOCH500 and EPOCH600 share 119, so converting 119
        /// back to a name yields only one of the two.
        /// </summary>
        EPOCH4PLUS_PRODUCT_ID = 100, //0x64
        EPOCHLT_PRODUCT_ID = 106,//0x6A,
        EPOCHXT_PRODUCT_ID = 115, //0X73
        EPOCHLTC_PRODUCT_ID = 117, //0X75
        EPOCH1000_PRODUCT_ID = 128,
        EPOCH500_PRODUCT_ID = 119,
        EPOCH600_PRODUCT_ID = 119,
        DMG2_PRODUCT_ID = 104,
        D35DL_PRODUCT_ID = 108,
        D38DLP_PRODUCT_ID = 133,
        D45MG_PRODUCT_ID = 134,
        D8600_PRODUCT_ID = 135,
        EPOCH650_PRODUCT_ID = 183,
        EPOCH6LT_PRODUCT_ID = 199
    }

    public enum DeviceTools
    {
        DevTools_UpgradeDeviceSoftware,
        DevTools_MG2UpgradeDeviceSoftware,
        DevTools_EditableParameters,
        DevTools_TransmitEditableParameters,
        DevTools_DatabaseBackup,
        DevTools_DatabaseRestore,
        DevTools_DGSProbeLibrary,
        DevTools_ScreenCapture,
        DevTools_UpdateTransducerTable,
        DevTools_CustomLanguage,
        DevTools_WinXL,
        DevTools_FieldUpgrade,
        DevTools_SplashScreen,
        DevTools_DashBoard,
        DevTools_DeviceInfo,
        DevTools_SetOptionsKey,
        DevTools_ReportHeaders,
        DevTools_DatabaseReset,
        DevTools_ExtCustomLanguage,
        DevTools_ExcelCustomLanguage,
        DevTools_Terminal,
        DevTools_RemotePlayback,
        DevTools_MeasurementSetup,
        DevTools_LTCUpgradeDeviceSoftware,
        DevTools_TextFileImport
    }

    public enum ID_TYPE
    {
        /// <summary>
        /// Because UnKnown is set to -1, the remaining types count up from 0: Incremental is 0 and
        /// Generic_FD is 10. CAL restates the next value, 11, and IMG jumps to 255.
        /// </summary>
        UnKnown = -1,
        Incremental,
        Sequential,
        Cust_Pt_Seq,
        Grid_2d,
        Custpt_2d,
        Grid_3d,
        Boiler,
        Manual,
        Grid_2d_Epri,
        Custpt_3d,
        Generic_FD,
        CAL = 11,
        IMG = 255
    }
}
