/*
 * Sends serial line-control commands to the Windows EscapeCommFunction API for one port handle and
 * remembers the last successful command for each signal. Each setter property routes through
 * ExtFunc, which first refuses signals marked unavailable, then calls the API, and only on success
 * records the new state. Getters read that recorded state back rather than querying the port.
 */
using System;
using System.Runtime.InteropServices;
namespace SerialPorts
{

	internal class Win32Escape
	{
		internal const uint SETXOFF  = 1; 	// '^S'
		internal const uint SETXON   = 2; 	// '^Q'
		internal const uint SETRTS   = 3; 
		internal const uint CLRRTS   = 4; 
		internal const uint SETDTR   = 5;
		internal const uint CLRDTR   = 6; 
		internal const uint RESETDEV = 7;
		internal const uint SETBREAK = 8;
		internal const uint CLRBREAK = 9;

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool EscapeCommFunction(IntPtr hFile, uint dwFunc);

		/// <summary>
		/// Two bits per signal: bits 0-1 XON/XOFF, 2-3 RTS, 4-5 DTR, 6-7 break. In each pair, 01
		/// means set, 10 means cleared, 11 means unavailable, and 00 means no command has succeeded
		/// yet.
		/// </summary>
		private byte escState;
		private IntPtr handle;
		private string fault;

		internal Win32Escape(IntPtr handle)
		{
			this.handle = handle;
			escState = 0;
		}

		internal bool ExtFunc(uint code)
		{
			// A pair of 11 blocks the command before any API call, so neither the port nor Fault
			// changes.
			if(((code == SETXOFF) || (code == SETXON))  && ((escState & 0x03)==0x03))    return false;
			if(((code == SETRTS)  || (code == CLRRTS))  && ((escState & 0x0C)==0x0C))    return false;
			if(((code == SETDTR)  || (code == CLRDTR))  && ((escState & 0x30)==0x30))    return false;
			if(((code == SETBREAK)|| (code == CLRBREAK)) && ((escState & 0xC0)==0xC0))   return false;
			if(!EscapeCommFunction(handle, code))
			{
				fault = "EscapeCommFunction() Failed. System Returned Error Code: "
							+ Marshal.GetLastWin32Error().ToString();
				return false;
			}

			switch(code)
			{
				case SETXOFF:
					// The mask keeps the other pairs and replaces only this one; for example, RTS
					// state 0x04 after CLRRTS becomes (0x04 & 0xF3) | 0x08 = 0x08.
					escState = (byte)((escState & 0xFC) | 0x01);
					break;
				case SETXON:
					escState = (byte)((escState & 0xFC) | 0x02);
					break;
				case SETRTS:
					escState = (byte)((escState & 0xF3) | 0x04);
					break;
				case CLRRTS:
					escState =(byte)( (escState & 0xF3) | 0x08);
					break;
				case SETDTR:
					escState = (byte)((escState & 0xCF) | 0x10);
					break;
				case CLRDTR:
					escState = (byte)((escState & 0xCF) | 0x20);
					break;
				case SETBREAK:
					escState = (byte)((escState & 0x3F) | 0x40);
					break;
				case CLRBREAK:
					escState = (byte)((escState & 0x3F) | 0x80);
					break;
				default:
					return false;
			}

			return true;
		}

		public byte EscState 
		{
			get{return escState;}
			set{escState = value;}
		}

		public bool XOFFavailable
		{
			get{return ((escState & 0x03) != 0x03);}
			// Marking a pair available resets it to 00, so the getter for that signal reads false
			// until a command succeeds.
			set{if(value == true) escState &= 0xFC;  else    escState |= 0x03;}
		}
	
		public bool XOFF
		{
			get{return ((escState & 0x03) == 0x01);}
			// The result of ExtFunc is discarded here, so a refused or failed command shows only
			// as an unchanged getter value and, for API failures, in Fault.
			set{ExtFunc(value==true ? SETXOFF : SETXON);}
		}

		public bool RTSavailable
		{
			get{return ((escState & 0x0C) != 0x0C);}
			set{if(value == true) escState &= 0xF3;  else    escState |= 0x0C;}
		}

		public bool RTS
		{
			get{return ((escState & 0x0C) == 0x04);}
			set{ExtFunc(value == true ? SETRTS : CLRRTS);}
		}

		public bool DTRavailable
		{
			get{return ((escState & 0x30) != 0x30);}
			set{if(value == true) escState &= 0xCF;  else    escState |= 0x30;}
		}
	
		public bool DTR
		{
			get{return ((escState & 0x30) == 0x10);}
			set{ExtFunc(value==true ? SETDTR : CLRDTR);}
		}

		public bool BreakAvailable
		{
			get{return ((escState & 0xC0) != 0xC0);}
			set{if(value == true) escState &= 0x3F;  else    escState |= 0xC0;}
		}
	
		public bool Break
		{
			get{return ((escState & 0xC0) == 0x40);}
			set{ExtFunc(value==true ? SETBREAK : CLRBREAK);}
		}

		internal string Fault{get{return fault;}}
	}
}
