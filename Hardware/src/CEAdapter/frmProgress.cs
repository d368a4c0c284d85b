/*
 * Shows a fixed "Please Wait" window with one or two progress bars and a status text box, which
 * callers drive through its properties. Each constructor builds the controls, sizes the bars and
 * creates a worker thread without starting it. Loading the form replaces and starts that thread,
 * which pauses briefly, copies m_iProgress into the first bar and repaints. After that, every
 * property setter repaints at once. Setting Run to false stops the worker and closes the window.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Timers;


namespace CEAdapter
{
	public class frmProgress : Form
	{
		protected System.Timers.Timer m_ProgTimer;
        private Thread thread;

		public Boolean m_bRun;
        
		private int m_iProgress;
        /// <summary>
        /// Default maximum for the first bar, replaced by the iMax argument in the other two
        /// constructors.
        /// </summary>
        private int m_iProgressMax = 100;
		
		private GroupBox groupBox1;
		private ProgressBar progressBar1;
		private TextBox txtProgress;
        private ProgressBar progressBar2;
        
        private CProgress m_cProgress1;
        private CProgress m_cProgress2;

		private System.ComponentModel.Container components = null;

        public frmProgress()
		{
			InitializeComponent(); // required by Windows Form Designer

            Control.CheckForIllegalCrossThreadCalls = false;                // to turn off accessing threads error checking

            m_iProgress = 0;
            m_cProgress1 = new CProgress(progressBar1, 0, 100, 0);
            // The second bar gets a maximum of 0 and stays hidden here, as in the one-argument
            // constructor; only the two-argument constructor shows it.
            m_cProgress2 = new CProgress(progressBar2, 0, 0, 0);
            progressBar1.Visible = true;
            progressBar2.Visible = false;
            
            m_ProgTimer = new System.Timers.Timer();
			m_ProgTimer.Interval = 500;
			m_ProgTimer.Enabled = false;							// disable the timer
			m_bRun = true;

			// The thread is created but not started; StartThread replaces it with a new one when
			// the form loads.
			thread = new Thread(new ThreadStart(UpdateProgress));
        }

        public frmProgress(int iMax)
        {
            InitializeComponent(); // required by Windows Form Designer

            Control.CheckForIllegalCrossThreadCalls = false;                // to turn off accessing threads error checking

            m_iProgress = 0;
            m_iProgressMax = iMax;
            progressBar1.Maximum = iMax;
            m_cProgress1 = new CProgress(progressBar1, 0, iMax, 0);
            m_cProgress2 = new CProgress(progressBar2, 0, 0, 0);
            progressBar1.Visible = true;
            progressBar2.Visible = false;

            m_ProgTimer = new System.Timers.Timer();
            m_ProgTimer.Interval = 500;
            m_ProgTimer.Enabled = false;							// disable the timer
            m_bRun = true;

            thread = new Thread(new ThreadStart(UpdateProgress));
     
        }

        /// <summary>
        /// Two-bar variant: iMax1 sizes progressBar1, the lower bar at y 109, and iMax2 sizes
        /// progressBar2 just above it; both bars are shown.
        /// </summary>
        public frmProgress(int iMax1, int iMax2)
	    {
		    InitializeComponent(); // required by Windows Form Designer

            Control.CheckForIllegalCrossThreadCalls = false;                // to turn off accessing threads error checking

            m_iProgress = 0;
            m_iProgressMax = iMax1;
            progressBar1.Maximum = iMax1;
            m_cProgress1 = new CProgress(progressBar1, 0, iMax1, 0);
            m_cProgress2 = new CProgress(progressBar2, 0, iMax2, 0);
            progressBar1.Visible = true;
            progressBar2.Visible = true;

            m_ProgTimer = new System.Timers.Timer();
		    m_ProgTimer.Interval = 500;
		    m_ProgTimer.Enabled = false;							// disable the timer
		    m_bRun = true;

            thread = new Thread(new ThreadStart(UpdateProgress));
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Aborts the constructor's thread, waits 100 ms and repaints, then starts a fresh
        /// UpdateProgress thread at above-normal priority.
        /// </summary>
        private void StartThread()
        {
            thread.Abort();
            Thread.Sleep(100);

            Invalidate();

            thread = new Thread(new ThreadStart(UpdateProgress));
            thread.Priority = System.Threading.ThreadPriority.AboveNormal;
            thread.Start();
        }

		/// <summary>
		/// Runs once per start and does not loop: after 50 ms it copies m_iProgress into the first
		/// bar, and any value above 99 wraps to 0, so 100 is shown as 0.
		/// </summary>
		protected void UpdateProgress()
		{
            Thread.Sleep(50);

            progressBar1.Value = m_iProgress;
            if (progressBar1.Value > 99) progressBar1.Value = 0;

            progressBar1.Update();
            Update();
        }

		private void InitializeComponent()
		{
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.txtProgress = new System.Windows.Forms.TextBox();
            this.progressBar2 = new System.Windows.Forms.ProgressBar();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.progressBar2);
            this.groupBox1.Controls.Add(this.progressBar1);
            this.groupBox1.Controls.Add(this.txtProgress);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(372, 148);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(14, 109);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(344, 23);
            this.progressBar1.TabIndex = 0;
            // 
            // txtProgress
            // 
            this.txtProgress.BackColor = System.Drawing.SystemColors.Control;
            this.txtProgress.Location = new System.Drawing.Point(14, 29);
            this.txtProgress.Name = "txtProgress";
            this.txtProgress.Size = new System.Drawing.Size(344, 20);
            this.txtProgress.TabIndex = 1;
            // 
            // progressBar2
            // 
            this.progressBar2.Location = new System.Drawing.Point(14, 74);
            this.progressBar2.Name = "progressBar2";
            this.progressBar2.Size = new System.Drawing.Size(344, 23);
            this.progressBar2.TabIndex = 2;
            // 
            // frmProgress
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(400, 197);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MinimizeBox = false;
            this.Name = "frmProgress";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Please Wait ....";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmProgres_Closing);
            this.Load += new System.EventHandler(this.frmProgres_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

		/// <summary>
		/// Both true and false store the flag and pause 100 ms; only false goes on to abort the
		/// worker, wait 200 ms and close the form.
		/// </summary>
		public bool Run 
        {
			get 
            {
				return m_bRun;
			}

			set 
            {
				m_bRun = value;

                Thread.Sleep(100);

				if (!value) 
                {
                    thread.Abort();
                    Thread.Sleep(200);
                    Close();
				}
			}
		}

		public Int32 ProgressBarValue 
        {
			get 
            {
                Update();

				return progressBar1.Value;
			}

			set 
            {
										
				// The maximum grows instead of rejecting the value: with Maximum 100, setting 150
				// first raises Maximum to 150 and then sets Value to 150.
				if (value > progressBar1.Maximum) 
                    progressBar1.Maximum = value;

				progressBar1.Value = value;
                
                progressBar1.Update();
                Update();
			}
		}

        public Int32 ProgressBar2Value
        {
            get
            {
                Update();

                return progressBar2.Value;
            }

            set
            {

                // Same growing rule as ProgressBarValue, applied to the second bar.
                if (value > progressBar2.Maximum)
                    progressBar2.Maximum = value;

                progressBar2.Value = value;

                progressBar2.Update();
                Update();
            }
        }

        public string ProgressText
		{
			set 
            {				
				txtProgress.Text = value;
                txtProgress.Update();
                Update();
			}
		}

        public Int32 ProgressBarMaximum
        {
            get
            {
                Update();

                return progressBar1.Maximum;
            }

            set
            {

                // This does not change m_iProgressMax, which keeps the value given to the
                // constructor.
                progressBar1.Maximum = value;

                progressBar1.Update();
                Update();
            }
        }

        public Int32 ProgressBar2Maximum
        {
            get
            {
                Update();

                return progressBar2.Maximum;
            }

            set
            {

                progressBar2.Maximum = value;

                progressBar2.Update();
                Update();
            }
        }
        
		/// <summary>
		/// Closing only disables the timer and clears the run flag; the worker thread is aborted
		/// only through the Run setter.
		/// </summary>
		private void frmProgres_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_ProgTimer.Enabled = false;
			m_bRun = false;
		}

		/// <summary>
		/// The worker thread is started only from here, once the form has loaded and its controls
		/// exist.
		/// </summary>
		private void frmProgres_Load(object sender, System.EventArgs e) 
        {
                StartThread();        
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
