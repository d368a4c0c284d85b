/*
 * Declares callback signatures for parse progress, export updates, tool activation and view
 * enabling.
 */
namespace ObtaLio
{
    public delegate void ParseProgressDelegate(string strText, int iValue, int iMax);
    public delegate void ExportUpdateDelegate();
    public delegate void ToolsActivateDelegate();
    public delegate void ToolViewEnableDelegate(bool bEnable);
}
