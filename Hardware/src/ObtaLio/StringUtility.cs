/*
 * Answers character-class questions about strings with regular expressions, and picks packets out
 * of arrays of text lines by their prefix. Each check uses a pattern for any character that is not
 * allowed, and the numeric checks add shape patterns; the char overloads test the one-character
 * string. The packet helpers compare with StartsWith, so a name matches any line that begins with
 * it, and GetFTPBlock uses GetBlockIndex to find a start line and then the next "EOB" line.
 */
using System;
using System.Threading;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ObtaLio
{
    public class StringUtility
    {
        private static CultureInfo ci = Thread.CurrentThread.CurrentCulture;

        #region IsHexNumber
        public static bool IsHexNumber(char ch)
        {
            return (IsHexNumber(ch.ToString()));
        } // IsHexNumber

        public static bool IsHexNumber(string strToCheck)
        {
            // Empty text has no character that is not allowed, so it passes, as it does in the
            // other single-pattern checks: IsAlpha, IsUpperAlpha, IsLowerAlpha, IsAlphaNumeric and
            // IsHexNumeric.
            Regex hexNumberRegex = new Regex("[^a-fA-F0-9]");
            return !(hexNumberRegex.IsMatch(strToCheck));
        } // IsHexNumber

        #endregion		// IsHexNumber

        #region IsNaturalNumber

        public static bool IsNaturalNumber(char ch)
        {
            return (IsNaturalNumber(ch.ToString()));
        } // IsNaturalNumber

        public static bool IsNaturalNumber(string strNumber)
        {
            Regex notNaturalPattern = new Regex("[^0-9]");
            // Needs digits only and at least one nonzero digit, so "007" passes while "0" and ""
            // do not.
            Regex naturalPattern = new Regex("0*[1-9][0-9]*");
            return !(notNaturalPattern.IsMatch(strNumber)) && naturalPattern.IsMatch(strNumber);
        } // IsNaturalNumber

        #endregion		// IsNaturalNumber

        #region IsWholeNumber

        public static bool IsWholeNumber(char ch)
        {
            return (IsWholeNumber(ch.ToString()));
        } // IsWholeNumber

        public static bool IsWholeNumber(string strNumber)
        {
            Regex notWholePattern = new Regex("[^0-9]");

            // Digits only: "0" passes and "" is rejected.
            return ((strNumber != "") ? !(notWholePattern.IsMatch(strNumber)) : false);
        } // IsWholeNumber

        #endregion		// IsWholeNumber

        #region IsPositiveWholeNumber

        public static bool IsPositiveWholeNumber(char ch)
        {
            return (IsPositiveWholeNumber(ch.ToString()));
        } // IsPositiveWholeNumber

        public static bool IsPositiveWholeNumber(string str)
        {
            // Combines the digits-only test with IsPositiveNumber, which passes "0", so zero
            // counts here.
            bool bWhole = IsWholeNumber(str);
            bool bPosNumber = IsPositiveNumber(str);

            return (bWhole && bPosNumber);
        } // IsPositiveWholeNumber

        #endregion		// IsPositiveWholeNumber

        #region IsInteger

        public static bool IsInteger(char ch)
        {
            return (IsInteger(ch.ToString()));
        } // IsInteger

        public static bool IsInteger(string strNumber)
        {
            Regex notIntPattern = new Regex("[^0-9-]");
            // At most one leading '-' and then digits, anchored at both ends, so "-12" passes
            // while "1-2" and "-" do not.
            Regex intPattern = new Regex("^-[0-9]+$|^[0-9]+$");
            return !(notIntPattern.IsMatch(strNumber)) && intPattern.IsMatch(strNumber);
        } // IsInteger

        public static bool IsPositiveNumber(char ch)
        {
            return (IsPositiveNumber(ch.ToString()));
        } // IsPositiveNumber

        public static bool IsPositiveNumber(string strNumber)
        {
            // Commas count as points. The shape pattern needs a digit at the end, and the last
            // pattern rejects a second point, so "3.5" and ",5" pass while "5.", "1.2.3" and "-1"
            // fail.
            string strTmp = strNumber.Replace(',', '.');
            Regex notPosPattern = new Regex("[^0-9.]");
            Regex posAltPattern = new Regex("^[.][0-9]+$|[0-9]*[.]*[0-9]+$");
            Regex illegalPattern = new Regex("[0-9]*[.][0-9]*[.][0-9]*");
            return !(notPosPattern.IsMatch(strTmp)) && posAltPattern.IsMatch(strTmp) &&
                !(illegalPattern.IsMatch(strTmp));
        } // IsPositiveNumber

        public static bool IsNumber(char ch)
        {
            return (IsNumber(ch.ToString()));
        } // IsNumber

        public static bool IsNumber(object oNumber)
        {
            bool bRet = false;
            if (oNumber != null)
            {
                bRet = IsNumber(oNumber.ToString());
            } // if (oNumber != null)
            return bRet;
        } // IsNumber

        public static bool IsNumber(string strNumber)
        {
            // look to see if it contains "illegal" characters
            string strTmp = strNumber.Replace(',', '.');
            // Allows digits, points (commas become points) and '-'; a second point or a second '-'
            // anywhere is rejected, and the shape patterns need a digit at the end. "-3.5" and
            // "-.5" pass; "3-" and "1.2.3" do not.
            Regex notPosPattern = new Regex("[^0-9.-]");
            Regex illegalPattern1 = new Regex("[0-9]*[.][0-9]*[.][0-9]*");
            Regex illegalPattern2 = new Regex("[0-9]*[-][0-9]*[-][0-9]*");
            string strPositiveNumber = @"^([-]|[.]|[-.]|[0-9])[0-9]*[.]*[0-9]+$";
            string strPositiveInteger = @"^[-]?[0-9]+$";
            Regex posAltPattern = new Regex("(" + strPositiveNumber + ")|" + "(" + strPositiveInteger + ")");
            return !(notPosPattern.IsMatch(strTmp)) && !(illegalPattern1.IsMatch(strTmp)) && !(illegalPattern2.IsMatch(strTmp)) && posAltPattern.IsMatch(strTmp);
        } // IsNumber


        #endregion		// IsInteger

        #region IsAlpha
        public static bool IsAlpha(char ch)
        {
            return (IsAlpha(ch.ToString()));
        } // IsAlpha

        public static bool IsAlpha(string strToCheck)
        {
            Regex notAlphaPattern = new Regex("[^a-zA-Z]");
            return !(notAlphaPattern.IsMatch(strToCheck));
        } // IsAlpha

        #endregion		// IsAlpha

        #region IsUpperAlpa
        public static bool IsUpperAlpha(char ch)
        {
            return (IsUpperAlpha(ch.ToString()));
        } // IsUpperAlpha

        public static bool IsUpperAlpha(string strToCheck)
        {
            Regex notAlphaPattern = new Regex("[^A-Z]");
            return !(notAlphaPattern.IsMatch(strToCheck));
        } // IsUpperAlpha

        #endregion		// IsUpperAlpha

        #region IsLowerAlpha
        public static bool IsLowerAlpha(char ch)
        {
            return (IsLowerAlpha(ch.ToString()));
        } // IsLowerAlpha

        public static bool IsLowerAlpha(string strToCheck)
        {
            Regex notAlphaPattern = new Regex("[^a-z]");
            return !(notAlphaPattern.IsMatch(strToCheck));
        } // IsLowerAlpha

        #endregion		// IsLowerAlpha

        #region IsAlphaNumeric
        public static bool IsAlphaNumeric(char ch)
        {
            return (IsAlphaNumeric(ch.ToString()));
        } // IsAlphaNumeric

        public static bool IsAlphaNumeric(string strToCheck)
        {
            Regex notAlphaNumericPattern = new Regex("[^a-zA-Z0-9]");
            return !(notAlphaNumericPattern.IsMatch(strToCheck));
        } // IsAlphaNumeric

        #endregion		// IsAlphaNumeric

        #region IsHexNumeric
        public static bool IsHexNumeric(char ch)
        {
            // The char overload goes through IsHexNumber, which uses the same pattern as the
            // string overload below.
            return (IsHexNumber(ch.ToString()));
        } // IsHexNumeric

        public static bool IsHexNumeric(string strToCheck)
        {
            Regex notAlphaNumericPattern = new Regex("[^a-fA-F0-9]");
            return !(notAlphaNumericPattern.IsMatch(strToCheck));
        } // IsHexNumeric

        #endregion		// IsHexNumeric

        #region GetBlockData
        public static string GetBlockData(string[] strPackets, string strSearch)
        {
            string strRet = "";

            // Joins every line that starts with strSearch in array order, with no separator; no
            // match gives "".
            foreach (string strPacket in strPackets)
            {
                if (strPacket.StartsWith(strSearch))
                {
                    strRet += strPacket;
                } // if
            } // foreach

            return strRet;
        } // GetBlockData


        public static string[] GetFTPBlock(string[] strPackets, string strSOB)
        {
            string[] strRet = null;
            int nStartIndex, nEndIndex, nLength;

            nStartIndex = GetBlockIndex(strPackets, strSOB);
            // -1 from GetBlockIndex means there is no start line, and the result stays null.
            if (nStartIndex > -1)
            {
                // If no "EOB" packet follows, there is no block, as without a start marker.
                nEndIndex = GetBlockIndex(strPackets, "EOB", nStartIndex);
                if (nEndIndex < 0)
                    return null;

                // The block includes both the start line and the "EOB" line: a start at 2 and
                // "EOB" at 5 copy 4 lines.
                nLength = nEndIndex - nStartIndex + 1;
                strRet = new string[nLength];
                for (int ii = nStartIndex; ii <= nEndIndex; ii++)
                {
                    strRet[ii - nStartIndex] = strPackets[ii];
                } // for (int ii = )
            } // if

            return strRet;
        } // GetFTPBlock


        private static int GetBlockIndex(string[] strPackets, string strSearch, int iStart)
        {
            int iRet = -1;		// assume none found 
            // Linear scan from iStart for the first line with the prefix; the result is -1 when
            // there is none, including when iStart is past the end.
            for (int ii = iStart; ii < strPackets.Length; ii++)
            {
                if (strPackets[ii].StartsWith(strSearch))
                {
                    iRet = ii;
                    break;
                } // if
            } // for 

            return iRet;
        } // GetBlockIndex

        public static int GetBlockIndex(string[] strPackets, string strSearch)
        {
            return GetBlockIndex(strPackets, strSearch, 0);
        } // GetBlockIndex

        #endregion		// GetBlockData

        #region GetPacket
        public static string GetPacket(string[] strLines, string strPacketName)
        {
            // given packet name we will search the array looking for any
            // packet that starts with that name
            string strRet = "";
            // there is only a single packet
            foreach (string strLine in strLines)
            {
                // Returns only the first matching line, or "" if none matches.
                if (strLine.StartsWith(strPacketName))
                {
                    strRet = strLine;
                    break;
                } // if (strLine.StartsWith(strPacketName))
            } // foreach

            return strRet;
        } // GetPacket

        public static string[] GetPackets(string[] strLines, string strPacketName)
        {
            // given packet name we will search the array looking for any
            // packet that starts with that name
            System.Collections.ArrayList arLinesNums = new System.Collections.ArrayList();
            string[] strRet = null;

            // there can be 1>N packets that start w/ the same values
            for (int ii = 0; ii < strLines.Length; ii++)
            {
                if (strLines[ii].StartsWith(strPacketName))
                {
                    // Indices are collected first so that the result array can be sized exactly.
                    arLinesNums.Add(ii);
                }
            }

            // No match returns null rather than an empty array, unlike GetPacket, which returns
            // "".
            if (arLinesNums.Count > 0)
            {
                strRet = new string[arLinesNums.Count];
                for (int ii = 0; ii < arLinesNums.Count; ii++)
                {
                    strRet[ii] = strLines[(int)arLinesNums[ii]];
                }
            } // if 

            return strRet;
        } // GetPackets


        #endregion		// GetPacket
    } // class
} // namespace
