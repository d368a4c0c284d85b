using System;

namespace ObtaLio
{
	/// <summary>
	/// What the running process and operating system are built for.
	/// </summary>
	public class COSVersionInfo
	{
		public enum ESoftwareArchitecture
		{
			Unknown = 0,
			Bit32 = 1,
			Bit64 = 2
		}

		/// <summary>
		/// The architecture of this process, not of the operating system.
		/// </summary>
		public static ESoftwareArchitecture ProgramBits
		{
			get { return Environment.Is64BitProcess ? ESoftwareArchitecture.Bit64 : ESoftwareArchitecture.Bit32; }
		}

		/// <summary>
		/// True on a 64-bit operating system, even for a 32-bit process.
		/// </summary>
		public static bool IsWin64Bit
		{
			get { return Environment.Is64BitOperatingSystem; }
		}
	}
}
