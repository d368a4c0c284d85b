/*
 * Declares the adapter enums: error codes for file, table, criteria, probe, device and database
 * operations, plus device database kinds, reading-key order and survey table revisions.
 */
using System;

namespace CEAdapter
{
    public enum CEAdapterError
    {
        /// <summary>
        /// NONE is 0, the default value of any unset CEAdapterError.
        /// </summary>
        NONE,
        ERROR_WRITING_FILE,
        ERROR_WRITING_TABLES,
        ERROR_WRITING_CUSTOMPOINTS,
        ERROR_WRITING_CRITERIA_TABLE,
        ERROR_WRITING_CUSTOM_PROBE,
        ERROR_READING_TABLES,
        ERROR_READING_FILE,
        ERROR_READING_CRITERIA_TABLE,
        ERROR_CONNECTING_TO_DEVICE,
        ERROR_CLOSING_DEVICE,
        ERROR_PROBE_NAME_EXISTS,
        ERROR_FILE_OVER_12HOURS,
        ERROR_DELETING_FILE,
        ERROR_FILE_NOT_COMPATIBLE, //14 Decimal
        ERROR_NOT_SUPPORTED_IN_THIS_VERSION,
        ERROR_OPENING_DATABASE,
        ERROR_OEM_TYPES_DO_NOT_MATCH,
    }


    public enum DeviceDatabase
    {
        Datalogger,
        Parameters,
        Probe
    }


    public enum ReadingKeyOrder
    {
        ReadingKey,
        AfterReadingKey
    }


    public enum SurveyTableRevision
    {
        /// <summary>
        /// Each revision is stored as its number minus one.
        /// </summary>
        REV_1 = 0,
        REV_2 = 1,
        REV_3 = 2,
        REV_4 = 3
    }
}
