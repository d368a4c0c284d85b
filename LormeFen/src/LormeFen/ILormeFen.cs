/*
 * COM-visible contract for the device link: start it, stop it, set a parameter, and read a
 * parameter's value or key value.
 */
using System;

namespace LormeFen
{
	[System.Runtime.InteropServices.GuidAttribute("5482EEFC-53F5-42c7-A1C7-F4FE2F8754A8")]	
	public interface ILormeFen
	{
		bool Init();
		bool Stop();
		bool SetValue(string strParam,string strValue);
		bool GetValue(string strParam,ref string strValue);
		String[] GetValue(string strParam);
		String[] GetKeyValue(string strParam);
	}
}
