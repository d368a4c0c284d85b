/*
 * Checks names and IDs against a character set and a length limit for each kind, each check with a
 * char overload that tests one character. Several string checks also write a message into a shared
 * static field when they fail, and LastError returns it. Nothing clears it when a check passes, so
 * it holds the latest failure from any check, on any thread.
 */
using System;
using System.Text.RegularExpressions;

namespace ObtaLio
{
    public static class ValidNames
    {
        /// <summary>
        /// Holds the text of the most recent failing check; checks that pass leave it unchanged.
        /// </summary>
        static string m_strError = "";
        #region IsValidProbeName
        public static bool IsValidProbeName(string strToCheck)
        {
            // Any character outside the class rejects the name; empty text passes.
            Regex validProbeNamePattern = new Regex("[^a-zA-Z0-9-_]");
            return !(validProbeNamePattern.IsMatch(strToCheck));
        } // IsValidProbeName
        #endregion	// IsValidProbeName



        #region IsValidSurveyName ; used on dialog AddSceen
        public static bool IsValidSurveyName(char ch, int nMax)
        {
            return (IsValidSurveyName(ch.ToString(), nMax));
        } // IsValidSurveyName
        /// <summary>
        /// only alphanumeric characters, '#' and '-' are allowed as input
        /// </summary>
        /// <param name="strToCheck"></param>
        /// <returns></returns>
        public static bool IsValidSurveyName(string strToCheck, int nMax)
        {
            bool bRet = false;
            // The length is checked first; a name longer than nMax fails without its characters
            // being tested.
            if (strToCheck.Length <= nMax)
            {
                Regex validIDNamePattern = new Regex("[^A-Z0-9#-]");		// '_'-removed
                // Upper-casing before the test lets lower-case letters pass, so "ab-1" is valid
                // while "ab_1" is not.
                bRet = !(validIDNamePattern.IsMatch(strToCheck.ToUpper()));
                if (bRet == false)
                    m_strError = string.Format("The Name {0} Contains One or More Illegal Characters.  Valid Characters are {1}", strToCheck, "A-Za-z0-9#-");
            } // if
            else
            {
                m_strError = "Name Exceeds the Maximum Number of Characters.";
            } // else
            return bRet;
        } // IsValidSurveyName
        #endregion	// IsValidSurveyName


        #region IsValidSetupName ; used on all IO-Screens like 'Open Setup' ...
        public static bool IsValidSetupName(char ch, int nMax)
        {
            return (IsValidSetupName(ch.ToString(), nMax));
        } // IsValidSetupName
        public static bool IsValidSetupName(string strToCheck, int nMax)
        {
            bool bRet = false;
            if (strToCheck.Length <= nMax)
            {
                Regex validIDNamePattern = new Regex("[^A-Z0-9-]");
                // A bad character fails here without setting the shared error text; only a name
                // that is too long sets it.
                bRet = !(validIDNamePattern.IsMatch(strToCheck.ToUpper()));
            } // if
            else
            {
                m_strError = "msg_NameExeeds12Chars";
            } // else
            return bRet;
        } // IsValidSetupName
        #endregion	// IsValidSetupName


        #region IsValidNoteName
        public static bool IsValidNoteName(char ch, int nMax)
        {
            return (IsValidNoteName(ch.ToString(), nMax));
        } // IsValidNoteName
        public static bool IsValidNoteName(string strToCheck, int nMax)
        {
            bool bRet = false;
            if (strToCheck.Length <= nMax)
            {
                Regex validIDNamePattern = new Regex("[^A-Za-z0-9-]");    // '_'-removed
                // The input is upper-cased here as well, '#' is not accepted, and a failing
                // character leaves the shared error text unchanged.
                bRet = !(validIDNamePattern.IsMatch(strToCheck.ToUpper()));
            } // if
            else
            {
                m_strError = "Name Exceeds the Maximum Number of Characters.";
            } // else
            return bRet;
        } // IsValidNoteName
        #endregion	// IsValidNoteName





        #region IsValidID
        public static bool IsValidID(char ch, int nMax)
        {
            return (IsValidID(ch.ToString(), nMax));
        } // IsValidID
        public static bool IsValidID(string strToCheck, int nMax)
        {
            bool bRet = false;
            if (strToCheck.Length <= nMax)
            {
                // Allows '*', '#', ':', ',', '.', '/' and '-' besides letters and digits, so
                // "A1/B2:3" passes.
                Regex validIDNamePattern = new Regex("[^A-Za-z0-9*#:,./-]");
                bRet = !(validIDNamePattern.IsMatch(strToCheck.ToUpper()));
                if (bRet == false)
                {
                    m_strError = string.Format("The ID {0} Contains One or More Illegal Characters.  Valid Characters are {1}",strToCheck,"A-Za-z0-9*#:,./-");
                } // if
            } // if
            else
            {
                // The message names both the ID and the limit.
                m_strError = string.Format("The ID {0} Exceeds the Maximum Number of Characters ({1}).",strToCheck,nMax);
            } // else
            return bRet;
        } // IsValidID
        #endregion	// IsValidID


        #region IsValidDatasetName
        public static bool IsValidDatasetName(char ch, int nMax)
        {
            return (IsValidDatasetName(ch.ToString(), nMax));
        } // IsValidDatasetName
        /// <summary>
        /// Dataset-name should only contain the following: Alpha, Numbers, '#' and '-
        /// </summary>
        /// <param name="strToCheck"></param>
        /// <param name="nMax"></param>
        /// <returns></returns>
        public static bool IsValidDatasetName(string strToCheck, int nMax)
        {
            bool bRet = false;
            if (strToCheck.Length <= nMax)
            {
                Regex validIDNamePattern = new Regex("[^A-Za-z0-9#-]");		// '_' removed
                // Same character set as survey names; both kinds of failure set a message.
                bRet = !(validIDNamePattern.IsMatch(strToCheck.ToUpper()));
                if (bRet == false)
                    m_strError = string.Format("The Name {0} Contains One or More Illegal Characters.  Valid Characters are {1}", strToCheck, "A-Za-z0-9#-");
            } // if
            else
            {
                m_strError = "Name Exceeds the Maximum Number of Characters.";
            } // else
            return bRet;
        } // IsValidDatasetName

        // this is set when the call to IsValidX fails we can then pop-up an appropriate
        // dialog for the user
        public static string LastError
        {
            get { return m_strError; }
        } // LastError
        #endregion	// IsValidDatasetName



        #region IsValodDataBaseName

        /// <summary>
        /// basically the same as IsValidProbeName but cuts of extension first. 
        /// </summary>
        /// <param name="strToCheck"></param>
        /// <returns></returns>
        public static bool IsValidDatabaseName(string strToCheck)
        {
            bool bRet = false;
            // Lower-casing first lets each listed extension be removed in any letter case; each
            // one is removed wherever it appears, not only at the end, so "a.ltcb" becomes "ab".
            string inputCopy = strToCheck.ToLower();
            // Remove file extensions in case user entered it.
            inputCopy = inputCopy.Replace(".mdf", "");
            inputCopy = inputCopy.Replace(".ep4", "");
            inputCopy = inputCopy.Replace(".ltc", "");
            inputCopy = inputCopy.Replace (".500","");
            inputCopy = inputCopy.Replace (".epxt","");
            inputCopy = inputCopy.Replace(".ep1", "");
            // A name that was empty or only an extension is rejected; the rest must pass the same
            // character class as IsValidProbeName.
            if (inputCopy != "")
            {
                Regex validProbeNamePattern = new Regex("[^a-zA-Z0-9-_]");
                bRet = !(validProbeNamePattern.IsMatch(inputCopy));
            }
            return bRet;
        } // IsValidDatabaseName
        #endregion	// IsValidDatabaseName

    } // class
} // namespace
