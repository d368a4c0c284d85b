/*
 * Builds a fixed-size port settings dialog entirely in code. AddChoice lays out six labelled
 * drop-down lists, one row each, and preselects each list from the given PortSettings; the
 * handshake list is preselected from a separate argument instead. The port list offers the given
 * names without nulls. OK and Cancel only close the dialog with their result. Nothing is written
 * until the caller calls Save, which copies every selection back into the same PortSettings object
 * and then saves it to the file named at construction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SerialPorts
{
	/// <summary>
	/// Port settings dialog. The choices start from the given settings; Save writes them back into
	/// those settings and into the file.
	/// </summary>
	public class Settings : Form
	{
		private string m_strFile;
		private PortSettings m_cnfg;
		private ComboBox cboPort, cboBaud, cboParity, cboDataBits, cboStopBits, cboHandshake;

		/// <summary>
		/// The handshake starts from the settings' own FlowCtrl. The other constructor lets the
		/// caller preselect a different one.
		/// </summary>
		public Settings(string strFile, PortSettings cnfg, string[] strPorts) : this(strFile, cnfg, strPorts, cnfg.FlowCtrl)
		{
		}

		public Settings(string strFile, PortSettings cnfg, string[] strPorts, Handshake hsk)
		{
			m_strFile = strFile;
			m_cnfg = cnfg;
			Text = "Port Settings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new Size(260, 250);

			cboPort = AddChoice("Port", 0, Array.FindAll(strPorts, s => s != null), cnfg.PortName);
			// When the saved port is not among the offered names, no item gets selected. The saved
			// name is then put first and selected, so it is kept.
			if (cboPort.SelectedIndex < 0)
			{
				cboPort.Items.Insert(0, cnfg.PortName);
				cboPort.SelectedIndex = 0;
			}
			cboBaud = AddChoice("Baud rate", 1, Enum.GetValues(typeof(LineSpeed)), cnfg.BaudRate);
			cboParity = AddChoice("Parity", 2, Enum.GetValues(typeof(Parity)), cnfg.Parity);
			cboDataBits = AddChoice("Data bits", 3, Enum.GetValues(typeof(ByteSize)), cnfg.DataBits);
			cboStopBits = AddChoice("Stop bits", 4, Enum.GetValues(typeof(StopBits)), cnfg.StopBits);
			cboHandshake = AddChoice("Handshake", 5, Enum.GetValues(typeof(Handshake)), hsk);

			Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(90, 215) };
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(175, 215) };
			Controls.Add(btnOK);
			Controls.Add(btnCancel);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		/// <summary>
		/// Rows are 33 pixels apart, so row 5 sits just above the buttons at y 215. The current
		/// value is matched against the items by equality, so a value of another type, or one not
		/// in the list, leaves nothing selected.
		/// </summary>
		private ComboBox AddChoice(string strLabel, int iRow, Array values, object current)
		{
			Controls.Add(new Label { Text = strLabel, Location = new Point(10, 13 + iRow * 33), AutoSize = true });
			ComboBox cbo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(100, 10 + iRow * 33), Width = 150 };
			foreach (object value in values)
				cbo.Items.Add(value);
			cbo.SelectedItem = current;
			Controls.Add(cbo);
			return cbo;
		}

		public void Save()
		{
			m_cnfg.PortName = cboPort.SelectedItem.ToString();
			// Each cast reads the selected item back as the enum type its list was filled from.
			m_cnfg.BaudRate = (LineSpeed)cboBaud.SelectedItem;
			m_cnfg.Parity = (Parity)cboParity.SelectedItem;
			m_cnfg.DataBits = (ByteSize)cboDataBits.SelectedItem;
			m_cnfg.StopBits = (StopBits)cboStopBits.SelectedItem;
			m_cnfg.FlowCtrl = (Handshake)cboHandshake.SelectedItem;
			// This runs after FlowCtrl is assigned, so it sees the new handshake, and before the
			// settings are written to the file.
			m_cnfg.SetFlowControl();
			m_cnfg.Save(m_strFile);
		}
	}
}
