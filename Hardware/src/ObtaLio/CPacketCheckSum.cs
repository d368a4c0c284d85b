/*
 * Computes packet checksums as plain sums of the first 40 character or byte codes, taking a
 * string, a byte array or a char array.
 */
namespace ObtaLio
{
	public class CPacketCheckSum
	{
		public static int PACKET_SIZE=40;
		public static char STX=(char)2;
		public static char ETX=(char)3;
		public const long LOW_13_BIT=0x1FFF;

		public static long CalcPacketCheckSum(string str)
		{
			long lResult=0;
			char[] ar=str.ToCharArray();
			if(ar.Length<PACKET_SIZE)
			{
				// Input shorter than PACKET_SIZE yields -1, and anything past the first 40
				// elements is ignored; 40 spaces (code 32) sum to 1280.
				lResult=-1L;
			}
			else
			{
				for(int i=0;i<PACKET_SIZE;++i)
					lResult+=ar[i];
			}

			return lResult;
		}
		public static long CalcPacketCheckSum(byte[] bytes)
		{
			long lResult=0;
			if(bytes.Length<PACKET_SIZE)
			{
				lResult=-1L;
			}
			else
			{
				for(int i=0;i<PACKET_SIZE;++i)
					lResult+=bytes[i];
			}

			return lResult;
		}
		public static long CalcPacketCheckSum(char[] chars)
		{
			long lResult=0;
			if(chars.Length<PACKET_SIZE)
			{
				lResult=-1L;
			}
			else
			{
				for(int i=0;i<PACKET_SIZE;++i)
					lResult+=chars[i];
			}

			return lResult;
		}
		public static string PadRight(string str)
		{
			// Pads with spaces to 40 characters; longer strings come back unchanged rather than
			// cut.
			return str.PadRight(PACKET_SIZE);
		}


	}//End of CPacketCheckSum
}//End of namespace
