/*
 * Two enums; Thickness aliases DbFiles, so both equal 0.
 */
namespace DataRecords
{
    public enum CustomType
	{
		Point = 0,
		Elevation = 1
	}

	public enum DatasetTypes
	{
        DbFiles = 0,
        DbMasterProbe = 1,
        DbLocalProbe = 2,
        Thickness = DbFiles
	}

}
