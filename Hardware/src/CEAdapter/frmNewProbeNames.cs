using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CEAdapter
{
	/// <summary>
	/// Asks a new name for each uploaded probe (or measurement scheme) whose name is already on the
	/// unit. OK is taken only when every new name is filled in, unused on the unit and among the
	/// other new names. ProbeNameReference maps each old name to its new one.
	/// </summary>
	public class frmNewProbeNames : Form
	{
		private ArrayList m_arExistingNames;
		private Hashtable m_htNewNames;
		private Hashtable m_htNames = new Hashtable();
		private DataGridView grdNames;

		public frmNewProbeNames(ArrayList arExistingNames, Hashtable htNew, Hashtable htRename) : this(true, arExistingNames, htNew, htRename)
		{
		}

		/// <summary>
		/// bProbe false asks names of measurement schemes. htNew holds the uploaded items that keep
		/// their names; a new name may not take one of them either.
		/// </summary>
		public frmNewProbeNames(bool bProbe, ArrayList arExistingNames, Hashtable htNew, Hashtable htRename)
		{
			m_arExistingNames = arExistingNames;
			m_htNewNames = htNew ?? new Hashtable();
			Text = bProbe ? "New Probe Names" : "New Measurement Scheme Names";
			ClientSize = new Size(400, 300);

			Label lbl = new Label { Text = "These names are already on the device. Enter a new name for each:", Dock = DockStyle.Top, Height = 30 };
			grdNames = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
			grdNames.Columns.Add("Name", "Name");
			grdNames.Columns.Add("NewName", "New name");
			grdNames.Columns[0].ReadOnly = true;
			grdNames.Columns[0].AutoSizeMode = grdNames.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			foreach (DictionaryEntry entry in htRename)
				grdNames.Rows.Add(entry.Key.ToString(), "");

			Panel pnl = new Panel { Dock = DockStyle.Bottom, Height = 40 };
			Button btnOK = new Button { Text = "OK", Location = new Point(230, 8) };
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(315, 8) };
			btnOK.Click += new EventHandler(btnOK_Click);
			pnl.Controls.Add(btnOK);
			pnl.Controls.Add(btnCancel);
			Controls.Add(grdNames);
			Controls.Add(lbl);
			Controls.Add(pnl);
			CancelButton = btnCancel;
		}

		public Hashtable ProbeNameReference
		{
			get { return m_htNames; }
		}

		/// <summary>
		/// Returns "" when the names can be taken, or why not.
		/// </summary>
		private string CheckNames()
		{
			grdNames.EndEdit();
			Hashtable htNames = new Hashtable();
			foreach (DataGridViewRow row in grdNames.Rows)
			{
				string strOld = row.Cells[0].Value.ToString();
				string strNew = (row.Cells[1].Value ?? "").ToString().Trim();
				if (strNew == "")
					return "Enter a new name for " + strOld + ".";
				if (m_arExistingNames.Contains(strNew) || m_htNewNames.ContainsKey(strNew) || htNames.ContainsValue(strNew))
					return "The name " + strNew + " is already used.";
				htNames[strOld] = strNew;
			}
			m_htNames = htNames;
			return "";
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string strError = CheckNames();
			if (strError != "")
			{
				MessageBox.Show(this, strError, Text);
				return;
			}
			DialogResult = DialogResult.OK;
		}
	}
}
