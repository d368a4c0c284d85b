/*
 * Wraps an exception and builds a single display message from it at the moment it is assigned.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

namespace ObtaLio
{
	public class CExceptionError
	{
		private string m_strSource;
		private string m_strMessage;
		private string m_strStackTrace;
		private Exception m_theException;

		public CExceptionError()
		{
			
		}
		public CExceptionError(Exception theException)
		{
			TheException=theException;
		}

		public Exception TheException
		{
			get{return this.m_theException; }
			set
			{
				m_theException=value;
				string str=""; 
				// The message reads "Error: <Message> Line: <Source>" with the stack trace
				// following directly, with no separator. value must not be null, because its
				// Message is read.
				str+="Error: ";
				str+=m_theException.Message;
				str+=" Line: ";
				str+=m_theException.Source;
				str+=m_theException.StackTrace;
				this.m_strMessage=str; 
				this.m_strSource=m_theException.Source;
				this.m_strStackTrace=m_theException.StackTrace;
			}
		}
		public string ErrorMessage{get{return this.m_strMessage;}}
		/// <summary>
		/// These read the stored exception directly, so TheException must be set first; after the
		/// parameterless constructor they throw.
		/// </summary>
		public string ExceptionMessage{get{return this.m_theException.Message;}}
		public string ExceptionSource{get{return this.m_theException.Source;}}
	}
}
