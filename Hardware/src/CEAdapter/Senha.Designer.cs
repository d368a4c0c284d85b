using System;
using System.Windows.Forms;
using CEAdapter;

namespace CEAdapter
{
	/// <summary>
	/// The purpose of this form is to verify if the user knows
	/// the service key
	/// </summary>
	partial class Senha : Form
	{
		protected Int16 iContaBolinha; 		
	}
}
