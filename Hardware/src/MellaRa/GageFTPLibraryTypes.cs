/*
 * Declares enums for device models, library target classes, dataset increment and pattern kinds,
 * transducer element types, OEM variants and saved-data modes. There are no methods or shared
 * state. Each member is just its fixed numeric value, written out or implied by position.
 */
namespace MellaRa
{
    /// <summary>
    /// Values are hexadecimal. device_unknown = 0 is also default(DeviceType).
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// device_none is -1 and separate from device_unknown, so a test for one does not catch the
        /// other.
        /// </summary>
        device_none = -1,
        device_unknown = 0,
        device_epoch4 = 0x70202,
        device_epoch4plus = 0x70203,
        device_epochlt = 0x70204,
        device_epoch4b = 0x70205,
        device_epochxt = 0x70206,
        device_epochltcolor = 0x70207,
        device_epochAFD_PA = 0x70208,
        device_epoch1000 = 0x70209,
        device_epoch1000i = 0x7020A,
        device_epoch600 = 0x7020B,
        device_epoch650 = 0x7020C,
        device_epoch6lt = 0x7020D,
        device_host640 = 0x7020E,
        device_host1280 = 0x7020F,
        device_host3280 = 0x70210,
        device_36dlp = 0x80201,
        device_37dlp = 0x80202,
        device_mg2 = 0x80203,
        device_38dlp = 0x80204,
        device_45mg = 0x80205,
        device_27mg = 0x80206,
        device_28dlplus = 0x80207,
        device_35 = 0x80301,
        device_35dl = 0x80302,
        device_35dlhp = 0x80303,
        device_25p = 0x80401,
        device_25dlp = 0x80402,
        device_25hpdlp = 0x80403,
        device_25mmdlp = 0x80404,
        device_25mxdlp = 0x80405,
        device_8500 = 0x80501,
        device_8600 = 0x80502,
        /// <summary>
        /// The _rs232 members are separate values from the plain ones, e.g. device_35dl_rs232 is
        /// 0x89302 and device_35dl is 0x80302, so matching one does not cover the other.
        /// </summary>
        device_35dl_rs232 = 0x89302,
        device_35dlhp_rs232 = 0x89303,
        device_38dlp_rs232 = 0x89304,
        device_45mg_rs232 = 0x89305,
        device_25dl = 0x8FFF1,
        device_25dlhp = 0x8FFF2,
        device_25dlrr = 0x8FFF3,
        device_26xtdl = 0x8FFF4,
        device_26dlplus = 0x8FFF5,
        device_8000 = 0x8FFF6

    }

    /// <summary>
    /// Values are implicit, 0 to 10 in declaration order, e.g. tgtDatalogger = 4.
    /// </summary>
    public enum GageFtpClassTypes
    {
        tgt36DLPlus,
        tgt37DLPlus,
        tgt25DLPlus,
        tgt8500,
        tgtDatalogger,
        tgtDatalogger2,
        tgt38DLPlus,
        tgtEpochCompact,
        tgtEpochCe,
        tgtEpoch4Xml,
        tgt45DLPlus
    }

    /// <summary>
    /// Elevation = 1 here equals DataRecords.CustomType.Elevation, but the two are distinct types,
    /// so comparing them needs a cast.
    /// </summary>
    public enum DATASET_INCREMENTS_TYPE
    {
        Tube = 0,
        Elevation = 1,
        CustomPoint = 2
    }

    public enum DATASET_PATTERN_TYPE
    {
        STANDARD = 0,
        ZIGZAG = 1
    }

    public enum ThkTransducerType
    {
        Single_Element = 0,
        Dual_Element = 1
    }

    public enum OEM_LIST
    {
        FACTORY = 0,
        NORDARO = 1,
        MINEREN = 2,
        QUAREREN = 3,
        /// <summary>
        /// NW_RAIL shares 2 with MINEREN, so both parse to the same value, they cannot both be case
        /// labels in one switch, and ToString on 2 may give either name.
        /// </summary>
        NW_RAIL = 2,
        NORDARO_EXAMINATION = 101
    }

    public enum SavedDataMode
    {
        D_I = 0,
        I = 1,
        I_M = 2  //Recording only Imaging data
    }
}
