/*
 * Runs the Windows CE adapter against the folders of the CeUnitFolder fixture and expects each
 * database job to end in a licence error. It then checks the record classes on hand-built
 * DataTables and drives the new-probe-names dialog through its OK button. The Instruments
 * collection keeps xUnit from running these tests in parallel with others in that collection.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CEAdapter;
using DataRecords;
using Hardware;
using Xunit;

namespace Hardware.Tests
{
	/// <summary>
	/// The Windows CE unit's SQL CE databases: every adapter job stops at the licence the
	/// Primeworks stand-in refuses. What runs behind the licence is tested on data the adapter
	/// would read.
	/// </summary>
	[Collection("Instruments")]
	public class CeDatabaseTests : IClassFixture<CeUnitFolder>
	{
		readonly CeUnitFolder m_unit;

		public CeDatabaseTests(CeUnitFolder unit)
		{
			m_unit = unit;
		}

		static void Refused(CWinCEAdapter adapter)
		{
			Assert.Contains("license", adapter.LastError, StringComparison.OrdinalIgnoreCase);
		}

		[Fact]
		public void AdapterJobsEndAtTheLicence()
		{
			File.WriteAllText(Path.Combine(m_unit.Root, "Windows", "Datalogger.sdf"), "");
			CWinCEAdapter adapter = new CWinCEAdapter((long)MellaRa.DeviceType.device_epochxt);
			Assert.True(adapter.IsConnected);
			Refused(adapter);
			// The request text is the assertion message, so a failure names the request.
			foreach (string request in new[] { "FILEDIR?", "FILEREAD?SURVEY1", "EP?", "PE?", "SPLASHSCREEN?", "PROBEREAD?P1",
				"PROBEEXIST?P1", "FILEDELETE?SURVEY1", "OEM?", "DBVERSION?", "DEVICEREADINGTYPES?", "MEASSCHEMES?", "MEASSCHEMEDELETE?M1" })
			{
				adapter.SendRequest(request);
				Assert.True(adapter.LastError != "", request);
			}
			Assert.False(adapter.IsProbeUsedInReadings("P1"));
			Refused(adapter);
			DataTable probes = new DataTable("Probe");
			probes.Columns.Add("Name");
			DataRow probe = probes.Rows.Add("P1");
			// Paired by index with the commands below: GeneralKey for SPLASHWRITE, empty tables
			// for HEADERSWRITE and EP, the probe row under both keys for DGSPROBELIBRARY, and one
			// comma-separated scheme line for MEASSCHEMES.
			Hashtable[] uploads = {
				new Hashtable { { "GeneralKey", 0 } }, new Hashtable(), new Hashtable(),
				new Hashtable { { "Probe", probe }, { "ProbeSingleParameters", probe } },
				new Hashtable { { "MeasSchemes", new[] { "M1,1,2,3,4,5" } } } };
			string[] commands = { "SPLASHWRITE", "HEADERSWRITE", "EP", "DGSPROBELIBRARY", "MEASSCHEMES" };
			for (int i = 0; i < commands.Length; i++)
			{
				Assert.False(adapter.Send(commands[i], uploads[i]), commands[i]);
				Refused(adapter);
			}
			adapter.Close();
		}

		[Fact]
		public void LocalDatabaseEndsAtTheLicence()
		{
			string database = Path.Combine(m_unit.Pc, "Datalogger.sdf");
			File.WriteAllText(database, "");
			// Construction on a local file alone already records the licence refusal.
			CWinCEAdapter adapter = new CWinCEAdapter(database, true);
			Refused(adapter);
			adapter.SendRequest("FILEDIR?");
			Refused(adapter);
		}
	
		[Fact]
		public void DatasetRowsAndProbeRows()
		{
			DataTable datasets = new DataTable("DataSet");
			foreach (string column in new[] { "Name", "Description", "CriteriaKey", "ModeKey", "DataSetKey", "MetricUnits" })
				datasets.Columns.Add(column);
			// Values go in as strings, and the record must turn DataSetKey "11" into Key 11 and
			// MetricUnits "True" into a true flag.
			datasets.Rows.Add("TANK7", "Shell", "3", "2", "11", "True");
			CGageViewDatasetRecord thickness = new CGageViewDatasetRecord(DatasetTypes.Thickness, datasets);
			Assert.False(thickness.IsProbeList);
			Assert.Equal("TANK7", thickness.GetRecordAt(0).Name);
			Assert.Equal(11, thickness.GetRecordAt(0).Key);
			Assert.True(thickness.GetRecordAt(0).IsMetricUntis);

			DataTable probes = new DataTable("Probe");
			probes.Columns.Add("Description");
			probes.Columns.Add("ProbeTypeKey");
			probes.Rows.Add("D790", "4");
			CGageViewDatasetRecord probeList = new CGageViewDatasetRecord(DatasetTypes.DbLocalProbe, probes);
			Assert.True(probeList.IsProbeList);
			// ProbeTypeKey 4 comes back as CriteriaKey, and index 1, past the only row, gives
			// null.
			Assert.Equal(4, probeList.GetRecordAt(0).CriteriaKey);
			Assert.Null(probeList.GetRecordAt(1));

			DataTable comments = new DataTable("Comment");
			comments.Columns.Add("CommentKey");
			comments.Columns.Add("CommentID");
			comments.Rows.Add("5", "RUST");
			CGageViewCommentInfo comment = (CGageViewCommentInfo)new CGageViewCommentRecord(comments).GetRecords()[0];
			Assert.Equal("RUST", comment.Name);
			Assert.Equal("", comment.Description);
		}

		[Fact]
		public void NewProbeNamesDialog()
		{
			Hashtable clashes = new Hashtable { { "P1", null }, { "P2", null } };
			using (frmNewProbeNames namer = new frmNewProbeNames(new ArrayList { "P1", "P2", "P3" }, new Hashtable { { "P4", null } }, clashes))
			{
				namer.Show();
				DataGridView grid = namer.Controls.OfType<DataGridView>().Single();
				Button ok = namer.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single(b => b.Text == "OK");
				foreach (DataGridViewRow row in grid.Rows)
					row.Cells[1].Value = row.Cells[0].Value.ToString() == "P1" ? "P3" : "P2B";
				// PerformClick can block while another form is open. After 500 ms this thread
				// closes every open form but the dialog through BeginInvoke, which runs Close on
				// that form's UI thread.
				Thread closer = new Thread(() => { Thread.Sleep(500); foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) if (f != namer) f.BeginInvoke(new Action(f.Close)); });
				closer.Start();
				ok.PerformClick();
				closer.Join();
				Assert.NotEqual(DialogResult.OK, namer.DialogResult);

				// Second round: each name gets a unique -NEW suffix, so OK succeeds and
				// ProbeNameReference maps each old name to its new one.
				foreach (DataGridViewRow row in grid.Rows)
					row.Cells[1].Value = row.Cells[0].Value + "-NEW";
				ok.PerformClick();
				Assert.Equal(DialogResult.OK, namer.DialogResult);
				Assert.Equal("P1-NEW", namer.ProbeNameReference["P1"]);
				Assert.Equal("P2-NEW", namer.ProbeNameReference["P2"]);
			}
		}
	}
}
