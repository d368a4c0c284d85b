/*
 * Converts between strings and numbers, and decodes device text encodings into numbers. The number
 * helpers trim their input, turn empty text into zero and mostly turn parse errors into zero.
 * ToFloat also rewrites the decimal separator to the culture's own and rounds to as many decimals
 * as the text carried, and it returns 0 for the dash and zero strings that IsLos accepts. The
 * device decoders read each character as a 4-bit digit counted from '0' or 'A', combine pairs into
 * byte samples or groups of eight into 32-bit words, and one reinterprets such a word as an IEEE
 * single.
 */
using System;
using System.Threading;
using System.Globalization;


namespace ObtaLio
{
    public class PanConvert
    {
        /// <summary>
        /// Captured once, when the class is first used, from whichever thread touches it first;
        /// later changes to a thread's CurrentCulture do not reach ToFloat, NumberDecimalSeparator
        /// or FormatLTCString.
        /// </summary>
        private static CultureInfo ci = Thread.CurrentThread.CurrentCulture;

        #region Constructors

        public PanConvert()
        {
        }

        #endregion

        #region Static Functions

        public static bool ToBoolean(object obj)
        {
            // A null object reads as false; anything else goes through its ToString text.
            return obj != null ? ToBoolean(obj.ToString()) : false;
        }

        /// <summary>
        /// Whitespace-only text is false; otherwise Convert.ToBoolean accepts only "True" or
        /// "False" in any letter case, and it throws FormatException for other text, which reaches
        /// the caller. A null string throws on Trim.
        /// </summary>
        public static bool ToBoolean(string str) 
        {
            str = str.Trim();
            return (str == "" ? false : System.Convert.ToBoolean(str));
        } // ToBool

        /// <summary>
        /// A boxed float is rounded directly by Convert.ToInt32, which rounds halves to even (2.5f
        /// gives 2); every other type, including a boxed double, goes through its text and
        /// ToInteger, where failures give 0.
        /// </summary>
        public static int ToInt32(object obj)
        {
            int iValue = 0;
            if (obj != null)
            {
                if (obj is float)
                    iValue = System.Convert.ToInt32(((float)obj));
                else
                    iValue = ToInt32(obj.ToString());
            }
            return iValue;
        }

        public static int ToInt32(string str) 
        {
            // Shares ToInteger's parsing, so "3.7" gives 4 rather than failing.
            return ToInteger(str);
        }

        public static Int16 ToInt16(object obj)
        {
            return obj != null ? ToInt16(obj.ToString()) : (Int16)0;
        }

        /// <summary>
        /// There is no try here: text with a fraction, such as "1.5", or a value outside
        /// -32768..32767 throws to the caller.
        /// </summary>
        public static Int16 ToInt16(string str) 
        {
            str = str.Trim();
            return (str == "" ? (Int16)0 : System.Convert.ToInt16(str));
        }

        /// <summary>
        /// Forwards to ToInt32(object), so a string passed as object still ends in
        /// ToInteger(string).
        /// </summary>
        public static int ToInteger(object obj) 
        {
            return ToInt32(obj);
        }

        public static int ToInteger(string str) 
        {
            int nNumber = 0;

            try	
            {
                str = str.Trim();
                
                // Parsing as Single first lets fractional text through: in a culture that uses
                // '.', "12.6" becomes 12.6f and then 13. Single holds about seven significant
                // digits, so "123456789" comes back as 123456792.
                nNumber = (str == "" ? 0 : System.Convert.ToInt32(System.Convert.ToSingle(str)));
            } // try
            catch 
            {
                // Null text, text that does not parse and values beyond the Int32 range all end
                // here as 0.
                nNumber = 0;
            } // catch

            return nNumber;
        } // ToInteger

        public static uint ToUInt32(string str)
        {
            uint nNumber = 0;

            try 
            {
                str = str.Trim();

                // Negative text such as "-1" and fractions such as "1.5" throw inside
                // Convert.ToUInt32 and are caught, giving 0.
                nNumber = (str == "" ? 0 : System.Convert.ToUInt32(str));
            } // try
            catch 
            {
                nNumber = 0;
            } // catch

            return nNumber;
        } // ToUInt32

        public static double ToDouble(object obj)
        {
            return obj != null ? ToDouble(obj.ToString()) : 0d;
        }

        public static double ToDouble(string str) 
        {
            double dValue = 0d;

            try
            {
                str = str.Trim();
                // Parses with the current culture; any failure, including null text, gives 0.
                dValue = (str == "") ? 0d : System.Convert.ToDouble(str);
            }
            catch 
            {
                dValue = 0d;
            }

            return dValue;
        }

        public static float ToSingle(double dblData)
        {
            // Narrows to float, then goes through the float's text and ToFloat, which rounds to as
            // many decimals as that text shows.
            return ToSingle((float)dblData);
        }

        public static float ToSingle(float fdata)
        {
            return ToSingle(fdata.ToString());
        }

        public static float ToSingle(object obj)
        {
            // No null check here, unlike ToFloat(object), which maps null to "0.0".
            return PanConvert.ToFloat(obj.ToString());
        }

        public static float ToSingle(string str)
        {
            return PanConvert.ToFloat(str);
        }

        public static float ToFloat(object obj)
        {
            return ToFloat(obj != null ? obj.ToString() : "0.0");
        }

        public static float ToFloat(string str) 
        {
            float fRet = 0;
            int nDecimalPlaces;
            string strDecimalSeparator;

            if (str != "")
            {
                // Counted on the untrimmed input: "12.345" gives 3. Text without "." counts every
                // character, so "250" gives 3, which leaves an integer unchanged after rounding.
                nDecimalPlaces = GetDecimalPlaces(str);
                // Math.Round on a double accepts at most 15 digits and throws beyond that, so the
                // count is capped.
                if (nDecimalPlaces > 15) nDecimalPlaces = 15;
                strDecimalSeparator = ci.NumberFormat.NumberDecimalSeparator;
                if (!PanConvert.IsLos(str))
                {
                    try
                    {

                        // Turns either separator into the culture's, so "1.5" and "1,5" both parse
                        // as one and a half whatever the culture uses.
                        switch (strDecimalSeparator)
                        {
                            case ",":
                                str = str.Trim().Replace(".", ",");
                                break;
                            case ".":
                                str = str.Trim().Replace(',', '.');
                                break;
                        }

                        fRet = System.Convert.ToSingle(str, ci);
                        // Only runs for text that IsLos rejected; text it accepts skips this block
                        // and returns 0.
                        fRet = (float)System.Math.Round((double)fRet, nDecimalPlaces);
                        string strRet = fRet.ToString();
                        if (strRet.IndexOf("E+") > -1)		// sometimes we get the value in exp notation
                        {
                            // If the rounded float prints in exponent form, the text is parsed
                            // again with "." as separator through the current thread culture and
                            // rounded once more.
                            str = str.Trim().Replace(",", ".");
                            fRet = System.Convert.ToSingle(str);
                            fRet = (float)System.Math.Round((double)fRet, nDecimalPlaces);
                        }
                    } // try
                    catch
                    {
                        // This fallback parse has no handler of its own, so text that failed above
                        // with a parse error throws to the caller here.
                        fRet = System.Convert.ToSingle(str);
                    } // catch
                } // if (!IsLos(str))
            } // if (str != "")

            return fRet;
        } // ToFloat(string str)

        public static System.DateTime ToDateTime(object obj) 
        {
            // A null obj throws on ToString.
            return ToDateTime(obj.ToString());
        }


        public static System.DateTime ToDateTime(string str) 
        {
            // Empty or whitespace text yields the time of the call; other text is parsed with the
            // current culture and throws on failure.
            System.DateTime dtRet = DateTime.Now;
            if (str.Trim() != "")
            {
                dtRet = System.Convert.ToDateTime(str);
            }
            return dtRet;
        } // ToDateTime

        /// <summary>
        /// Check the string to see if it represents LOS
        /// </summary>
        /// <param name="str">string to check</param>
        /// <returns>true if string is LOS</returns>
        public static bool IsLos(string str) 
        {
            bool bRet = false;
            // Dashes count as zero digits and both separators are dropped, so "--.---" becomes
            // "00000" and "0.000" becomes "0000"; both parse to 0 and count as LOS, as does empty
            // text, while "-5" becomes "05" and does not. Null text throws here, before the try.
            string strLocal = str.Replace('-', '0');
            strLocal = strLocal.Replace(".", "");
            strLocal = strLocal.Replace(",", "");
            if (strLocal == "")
                strLocal = "0";
            try
            {
                // Text with any other character, or digits beyond the Int32 range, throws here and
                // is treated as not LOS.
                int nTest = System.Convert.ToInt32(strLocal);
                bRet = (nTest == 0);
            } // try
            catch 
            {
                bRet = false;
            } // catch

            return bRet;
        } // IsLos


        public static string BoolToOnOffString(bool bValue)
        {
            return bValue ? "ON" : "OFF";
        }

        #endregion

        #region Number Format Functions


        public static string NumberDecimalSeparator
        {
            get
            {
                // Reads the separator from the culture captured when the class was first used, not
                // from the caller's current culture.
                return ci.NumberFormat.NumberDecimalSeparator;
            }
        }

        /// <summary>
        /// Allow user to enter "." instead of ","
        /// </summary>
        /// <param name="str">string to modify</param>
        /// <returns></returns>
        public static string SetNumberFormat(string str)
        {
            // Rewrites every "." or "," to the culture's separator: "1.5" becomes "1,5" under a
            // comma culture, and grouping separators are rewritten too.
            str = (NumberDecimalSeparator == ",") ? str.Replace(".", ",") : str.Replace(",", ".");
            return str;
        }

        public static string GetDecimalSeparator(string strData)
        {
            // Only tests for "."; text with neither separator also reports ",", as "12" does.
            return (strData.IndexOf(".") < 0) ? "," : ".";
        }

        public static int GetDecimalPlaces(string strData)
        {
            string strDecimalSeparator;
            int nDecimalIndex, nDPCount;

            strDecimalSeparator = GetDecimalSeparator(strData);
            // figure out how many decimal places are being returned
            nDecimalIndex = strData.IndexOf(strDecimalSeparator) + 1;
            // When the separator is absent, IndexOf gives -1, the index becomes 0 and the count is
            // the whole length; "3.25" gives 4 - 2 = 2.
            nDPCount = strData.Length - (nDecimalIndex);
            return nDPCount;
        }

        #endregion

        #region Epoch Conversion Functions

        /// <summary>
        /// Convert an Epoch 4 scan string to unsigned integer
        // Data format where each 4 bits is a character value that is between A and P (0-F)
        // the number will be represented in the form 0xGHABCDEF
        /// </summary>
        /// <param name="strData"></param>
        /// <returns></returns>
        public static uint Epoch4CharToUint32(string strData)
        {
            uint nNumber = 0;
            int nCharLen;
            char[] chCharArray;
            nCharLen = strData.Length;
            chCharArray = strData.ToCharArray();
            for (int j = nCharLen; j > 0; j--)
            {
                uint nMult;
                // Each character minus 'A' is one 4-bit digit, most significant first: "BC" gives
                // 1 * 16 + 2 = 18, and eight characters fill all 32 bits.
                nMult = (uint)(Convert.ToUInt32(chCharArray[(nCharLen) - j]) - 65);

                // (j - 1) * 4 is the bit position of the current digit; j counts down from the
                // length, so the first character lands in the highest nibble.
                nNumber = (uint)(nNumber + nMult * (uint)(1 << ((j - 1) * 4)));
            } // for

            return nNumber;
        } // Epoch4CharToUint32


        public static uint Epoch3CharToUint32(string strData)
        {
            uint nNumber = 0;
            int nCharLen;
            char[] chCharArray;
            nCharLen = strData.Length;
            chCharArray = strData.ToCharArray();
            for (int j = nCharLen; j > 0; j--)
            {
                uint nMult;
                // Same layout with '0' as digit zero, so "12" gives 18; characters after '9', such
                // as ':', give 10 and up.
                nMult = (uint)(Convert.ToUInt32(chCharArray[(nCharLen) - j]) - 48);

                nNumber = (uint)(nNumber + nMult * (uint)(1 << ((j - 1) * 4)));
            } // for

            return nNumber;
        } // Epoch3CharToUint32

        public static long ASCIIStringToInteger(string strData)
        {
            long lRet = 0;
            // All-digit text, with at most one leading '-', is read as a plain decimal number
            // instead.
            if (StringUtility.IsInteger(strData))
            {
                lRet = Int64.Parse(strData);
            }
            else
            {
                int nIndex = 0;
                const int startChar = 90;
                char[] chCharArray = strData.ToCharArray();
                for (int jj = chCharArray.Length - 1; jj >= 0; --jj)
                {
                    int nChar = chCharArray[jj];
                    // Any other text is read as base-90 digits from the last character backward,
                    // using each character's raw code. For example, "AB" gives 65*90 + 66 = 5916.
                    long nMult = (long)Math.Pow(startChar, nIndex++);
                    lRet += nMult * nChar;
                } // for
            } // else
            return lRet;
        } // ASCIIStringToInteger


        public static float[] Epoch3StringToAScan(string strData)
        {
            // Fixed sample count with '0' as digit zero; the next method uses 275 samples with 'A'
            // as digit zero.
            return PanConvert.EpochStringToAScan(strData, 220, 48);
        }

        public static float[] Epoch4StringToAScan(string strData)
        {
            return PanConvert.EpochStringToAScan(strData, 275, 65);
        }


        /// <summary>
        /// Convert a string in Epoch format to a Float array
        /// Each character represents a 4-bit number.  Two characters
        /// are used to represent 1 ascii value from 0-255
        /// </summary>
        /// <param name="strData"></param>
        /// <returns></returns>
        public static float[] EpochStringToAScan(string strData, int nLength, int iOffset)
        {
            // Calls the scaled overload with a factor of 1, so the samples are the plain byte
            // values.
            return EpochStringToAScan(strData, nLength, iOffset, 1.0f);
        }

        public static float[] EpochStringToAScan(string strData, int nLength, int iOffset, float fMult)
        {
            float[] fAScan;
            try
            {
                // Line breaks are removed first so that the character pairs stay aligned across
                // lines.
                strData = strData.Replace("\r\n", "");
                fAScan = new float[nLength];
                int i, j = 0;

                // Each pair is one sample: the high digit times 16 plus the low digit. With offset
                // 65, "BC" gives 1 * 16 + 2 = 18 before fMult. A trailing odd character is
                // ignored, and missing pairs leave zeros at the end of the array.
                for (i = 0; i < (strData.Length - 1); i += 2)
                {
                    int iChar1, iChar2;

                    char[] chChars1 = strData.ToCharArray(i, 1);
                    char[] chChars2 = strData.ToCharArray(i + 1, 1);
                    iChar1 = Convert.ToInt32(chChars1[0]) - iOffset;
                    iChar2 = Convert.ToInt32(chChars2[0]) - iOffset;
                    fAScan[j++] = (float)(fMult * ((16 * iChar1) + iChar2));
                } // for
            } // try
            catch
            {
                // Any failure, including null text or more pairs than nLength, returns a
                // one-element array.
                fAScan = new float[1];
            }	// catch
            return fAScan;
        } // EpochStringToAScan



        public static ulong[] Epoch4StringToUint32(string strData, int nLength)
        {
            int j = 0;
            ulong[] uResult = new ulong[nLength];
            // Reads nLength groups of eight characters; text shorter than nLength * 8 makes
            // Substring throw ArgumentOutOfRangeException, which is not caught.
            for (int i = 0; i < (nLength * 8); i += 8)
            {
                uResult[j++] = Epoch4CharToUint32(strData.Substring(i, 8));
            } // for

            return uResult;
        } // Epoch4StringToUint32


        /// <summary>
        /// Decodes two interleaved series: the first 2 * nLength characters hold one and the next 2
        /// * nLength the other, and the output alternates between them, so 4 * nLength characters
        /// are needed.
        /// </summary>
        private static float[] EpochStringToRF(string strData, int nLength, int iOffset)
        {
            float[] fRF;
            try
            {
                strData = strData.Replace("\r\n", "");
                fRF = new float[2 * nLength];
                int i, j = 0;

                for (i = 0; i < (2 * nLength); i += 2)
                {
                    int iChar1, iChar2;

                    char[] chChars1 = strData.ToCharArray(i, 1);
                    char[] chChars2 = strData.ToCharArray(i + 1, 1);
                    iChar1 = Convert.ToInt32(chChars1[0]) - iOffset;
                    iChar2 = Convert.ToInt32(chChars2[0]) - iOffset;
                    fRF[j++] = (16 * iChar1) + iChar2;

                    // The matching pair from the second half: with nLength 1 and offset 65, "ABAC"
                    // gives [1, 2], with "AB" taken from the first half and "AC" from the second.
                    chChars1 = strData.ToCharArray(i + (2 * nLength), 1);
                    chChars2 = strData.ToCharArray(i + 1 + (2 * nLength), 1);
                    iChar1 = Convert.ToInt32(chChars1[0]) - iOffset;
                    iChar2 = Convert.ToInt32(chChars2[0]) - iOffset;
                    fRF[j++] = (16 * iChar1) + iChar2;
                } // for
            } // try
            catch
            {
                // Short input or null text gives a one-element array.
                fRF = new float[1];
            }	// catch
            return fRF;
        } // EpochStringToRF


        public static float[] Epoch4StringToRF(string strData)
        {
            return EpochStringToRF(strData, 275, 65);
        }

        public static float[] Epoch3StringToRF(string strData)
        {
            return EpochStringToRF(strData, 220, 48);
        }

        #endregion

        // taken from http://www.elecdesign.com/Door_Openers/GFFs/TI_EP4-2_floatFN.txt
        public static unsafe float TICharToFloat(string data)
        {
            // Packs the characters as 4-bit digits counted from 'A' into one 32-bit word, most
            // significant first; eight characters fill it.
            int counter = data.Length;
            uint mantissa = 0;
            uint d_new;

            char[] chTIarray;
            chTIarray = data.ToCharArray();

            for (int j = 0; j < counter; ++j)
            {
                d_new = (uint)(Convert.ToUInt32(chTIarray[j]) - 65);
                mantissa = mantissa * 16;
                mantissa = mantissa + d_new;
            } // for

            float fRet = 0;

            uint sign;
            uint exponent;
            uint temp;

            // For "IAAAAAAA" the word is 0x80000000, and fRet stays 0.
            if (mantissa != 0x80000000)
            {
                // check for special zero case
                sign = mantissa & 0x00800000;
                // Bit 23 is the sign of the field below the top byte; the low 23 bits are negated
                // when the sign is set, then moved up one bit to line up with the shift below.
                exponent = (sign == 0) ? (mantissa & 0x007FFFFF) << 1 : ((~mantissa + 1) & 0x007FFFFF) << 1;
                temp = mantissa & 0xFF000000;
                mantissa = temp | exponent;
                // The top byte is the exponent; adding 0x7F000000 and then shifting right by one
                // puts a biased exponent into bits 23-30 of an IEEE single. All 'A' characters
                // give 0x7F000000 >> 1 = 0x3F800000, which is 1.0f.
                mantissa = mantissa + 0x7F000000;
                mantissa = mantissa >> 1;

                if (sign != 0) mantissa = mantissa + 0x80000000;

                float* val;
                // The pointer cast reinterprets the 32 bits as a float without converting them,
                // which is why the method is marked unsafe.
                val = (float*)&mantissa;
                fRet = (float)*val;
            }
            // Negative results come back as 0.
            fRet = (fRet >= 0) ? fRet : 0;

            return fRet;
        }



        /// <summary>
        /// Convert a string of 8-character TI float values to a float array
        /// </summary>
        /// <param name="strData"></param>
        /// <param name="nLength"></param>
        /// <returns></returns>
        public static float[] TIStringToFloat(string strData, int nLength)
        {
            int j = 0;
            float[] fResult = new float[nLength];
            // Needs at least nLength * 8 characters; shorter text makes Substring throw, and
            // nothing catches it.
            for (int i = 0; i < (nLength * 8); i += 8)
            {
                fResult[j++] = TICharToFloat(strData.Substring(i, 8));
            } // for
            return fResult;
        } // TIStringToFloat




        /// <summary>
        /// Returns a unity multiplier given a value where each
        /// 10 is a 10x multiplier and each 20 is a 100x multiplier
        /// 
        ///  Increment       Multiplier      New Gain
        ///  -------------------------------------------
        ///  0.1             1.0116          
        ///  0.5             1.0593      
        ///  0.9             1.1093      
        ///  1.0        If Value   1.122                
        ///  9.9        Value = 10      9.99                    Add 10 to Previous Value × 1.122
        ///  19.9       Value = 20      99.95                   Add 10 to Previous Value × 1.122
        /// </summary>
        /// <param name="fValue"></param>
        /// <returns></returns>
        public static float ToMultiplier(float fValue)
        {
            // Treats fValue as a gain in decibels: 20 gives 10 and 6 gives about 1.995. The double
            // goes through ToSingle, so it is rounded to as many decimals as its float text shows.
            return ToSingle(Math.Pow(10, fValue / 20f));
        } // ToMultiplier

        public static string FormatLTCString(float fValue, float fLosValue)
        {
            // Exact equality with the loss-of-signal sentinel shows as dashes, which get no
            // suffix.
            string strValue = (fValue == fLosValue) ? "--.---" : fValue.ToString();
            int nDecimalIndex;
            nDecimalIndex = strValue.IndexOf(PanConvert.ci.NumberFormat.NumberDecimalSeparator);
            if (nDecimalIndex < 0 && fValue != fLosValue)		// if it has no decimal value
            {
                // The suffix uses the culture's own separator.
                strValue += PanConvert.ci.NumberFormat.NumberDecimalSeparator + "0";
            }

            return strValue;
        } // FormatLTCString

        public static float FormatLTCFloat(string strValue, float fLosValue)
        {
            // IsLos runs first, so "0.000" and "--.---" both come back as fLosValue rather than 0.
            return IsLos(strValue) ? fLosValue : ToFloat(strValue);
        } // FormatLTCFloat

        public static string FormatLTCFloat(float fValue, string strFormat, int iMaxLength)
        {
            // The result is always exactly iMaxLength characters, padded with spaces or cut:
            // 3.14159f with "F3" and 4 gives "3.142" cut to "3.14" in a culture that uses '.'.
            string strRet = fValue.ToString(strFormat).PadRight(iMaxLength);
            if (strRet.Length > iMaxLength) strRet = strRet.Substring(0, iMaxLength);
            return strRet;
        } // FormatLTCFloat



        public static float[] ThicknessGageStringToAscan(string strWave, int iOffset)
        {
            char[] chChars = strWave.ToCharArray();
            float[] iChars = new float[chChars.Length];
            for (int ii = 0; ii < chChars.Length; ii++)
            {
                // One sample per character, its code minus iOffset, unlike the two-character pairs
                // of the scan decoders.
                iChars[ii] = Convert.ToInt32(chChars[ii]) - iOffset;
            } // for ii 
            return iChars;
        } // ThicknessGageStringToAscan

        /// <summary>
        /// Swap 2 float values
        /// </summary>
        /// <param name="fValue1"></param>
        /// <param name="fValue2"></param>
        public static void SwapValues(ref float fValue1, ref float fValue2)
        {
            float fValue;
            fValue = fValue2;
            fValue2 = fValue1;
            fValue1 = fValue;
            return;
        }

        public static float UnitsValueStringToFloat(string str)
        {
            // first make uppercase
            str = str.ToUpper();

            // get rid of all known strings
            str = str.Replace("/US", "");
            // "/US" is removed before "IN", so "0.5in/us" and "12.5MM" reduce to "0.5" and "12.5";
            // any other letters stay in and reach ToFloat.
            str = str.Replace("IN", "");
            str = str.Replace("MM", "");
            return PanConvert.ToFloat(str);
        } // UnitsValueStringToFloat

    } // PanConvert
} // ObtaLio
