/*
 * Keeps one static callback slot each for explorer progress, export updates, tool activation and
 * tool view enabling. Each Invoke method calls its slot only when something has been assigned to
 * it, so callers may fire an event when no listener is set.
 */
namespace ObtaLio
{
	public class DelegateManager
	{
		public static ParseProgressDelegate m_delegateExplorer=null;
		public static ExportUpdateDelegate m_delegateExport=null;
		public static ToolsActivateDelegate m_delegateTools=null;
		public static ToolViewEnableDelegate m_delegateToolView=null;
		public static void InvokeExplorer(string strText,int iValue,int iMax)
		{
			if(m_delegateExplorer!=null)
			{
				m_delegateExplorer(strText,iValue,iMax);
			}
		}
		public static void InvokeExport()
		{
			if(m_delegateExport!=null)
			{
				m_delegateExport();
			}
		}
		public static void InvokeToolActivate()
		{
			if(m_delegateTools!=null)
			{
				m_delegateTools();
			}
		}

		public static void InvokeToolViewEnable(bool bEnable)
		{
			if(m_delegateToolView!=null)
			{
				m_delegateToolView(bEnable);
			}
		}
		/// <summary>
		/// Report whether the explorer or export slot is currently assigned.
		/// </summary>
		public static bool UseExplorer{get{return m_delegateExplorer!=null;}}
		public static bool UseExport{get{return m_delegateExport!=null;}}
	}//End of DelegateManager()
}//End of namespace
