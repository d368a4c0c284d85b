/*
 * Wraps a WinForms ProgressBar, applying its range and start value at construction and then
 * advancing it one step at a time up to its maximum.
 */
using System.Windows.Forms;

namespace CEAdapter {
	public class CProgress {
		public ProgressBar progressBar = null;
		public int iMin = 0, iMax = 100, iVal = 0;

		public CProgress(ProgressBar pb) {
			InitializeProgressBar(pb);
		}

		public CProgress(ProgressBar pb, int min, int max, int val) {
			iMin = min;
			iMax = max;
			iVal = val;

			InitializeProgressBar(pb);
		}

		void InitializeProgressBar(ProgressBar pb) {
			progressBar = pb;
			progressBar.Minimum = iMin;
			progressBar.Maximum = iMax;
			progressBar.Value = iVal;
		}

		public void Increment() {
			iVal = progressBar.Value;
			// Stops at the maximum, since a larger Value would throw.
			if (iVal + 1 > progressBar.Maximum) {
				return;
			}

			progressBar.Value++;
		}
	}
}
