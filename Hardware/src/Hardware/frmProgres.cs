/*
 * Shows a fixed-size wait window with a message box and a progress bar that a background thread
 * keeps cycling while bRun is true. Loading the form starts that thread; setting Run to false
 * stops it and closes the window, and closing also clears bRun. Message replaces the whole text
 * and scrolls to its end.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;
using System.Threading;
namespace Hardware
{
 /// <summary>
 ///  This class provides functions for displaying
 ///  a progress bar. The functions are:
 /// 
 ///  1.set a title for the window
 ///  2 .set the minimum amount of the progress bar
 ///  3 .set the maximum amount of the progress bar
 ///  4. provide to a text field a message.
 /// 
 /// </summary>
 public class frmProgres : System.Windows.Forms.Form
 {
  private System.Windows.Forms.ProgressBar progressBar1;
  protected System.Timers.Timer ProgTimer; 
  private Thread thread;
  private Button button1;
  public bool bRun ;
  private TextBox txtMessage;
  private GroupBox groupBox1;
  /// <summary>
  /// Required designer variable.
  /// </summary>
  private System.ComponentModel.Container components = null;

  public frmProgres()
  {
   //
   // Required for Windows Form Designer support
   //
   InitializeComponent();

   // Lets the worker thread update the progress bar and form directly without invoking on the UI
   // thread.
   Control.CheckForIllegalCrossThreadCalls = false;

   ProgTimer = new System.Timers.Timer();
   ProgTimer.Interval = 500 ;
   ProgTimer.Enabled = false ;

   bRun = true ;
   thread = new System.Threading.Thread(new System.Threading.ThreadStart(UpdateProgress));  

  }

  /// <summary>
  /// Clean up any resources being used.
  /// </summary>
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
  /// Replaces the thread created in the constructor with a new one at AboveNormal priority.
  /// </summary>
  private void StartThread()
  {
   thread.Abort();
   Thread.Sleep(100);
   this.Invalidate() ; 	  
   thread = new System.Threading.Thread(new System.Threading.ThreadStart(UpdateProgress));  
   thread.Priority = ThreadPriority.AboveNormal ;
   thread.Start() ; 

  }

  /// <summary>
  /// This function starts the ProgressBar going.
  /// </summary>
  protected void UpdateProgress()
  {
   while(bRun)
   {
    Thread.Sleep(50) ;
    progressBar1.Value++;
    // The bar steps every 50 ms and wraps after 99: 99 becomes 100, then resets to 0, so Maximum
    // must be at least 100.
    if (progressBar1.Value > 99)
    {
     progressBar1.Value = 0 ;
    }
    progressBar1.Update() ;
    this.Update() ;
   }
  }


  #region Windows Form Designer generated code
  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
   this.progressBar1 = new System.Windows.Forms.ProgressBar();
   this.button1 = new System.Windows.Forms.Button();
   this.txtMessage = new System.Windows.Forms.TextBox();
   this.groupBox1 = new System.Windows.Forms.GroupBox();
   this.groupBox1.SuspendLayout();
   this.SuspendLayout();
	  

	  
   this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
   this.progressBar1.Location = new System.Drawing.Point(3, 246);
   this.progressBar1.Name = "progressBar1";
   this.progressBar1.Size = new System.Drawing.Size(421, 26);
   this.progressBar1.TabIndex = 1;
	  
   this.button1.Location = new System.Drawing.Point(152, 309);
   this.button1.Name = "button1";
   this.button1.Size = new System.Drawing.Size(90, 27);
   this.button1.TabIndex = 2;
   this.button1.Text = "button1";
   this.button1.UseVisualStyleBackColor = true;
   this.button1.Visible = false;
   this.button1.Click += new System.EventHandler(this.button1_Click);
	  
   this.txtMessage.BackColor = System.Drawing.Color.WhiteSmoke;
   this.txtMessage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
   this.txtMessage.Dock = System.Windows.Forms.DockStyle.Top;
   this.txtMessage.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
   this.txtMessage.Location = new System.Drawing.Point(3, 18);
   this.txtMessage.Multiline = true;
   this.txtMessage.Name = "txtMessage";
   this.txtMessage.ReadOnly = true;
   this.txtMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
   this.txtMessage.Size = new System.Drawing.Size(421, 219);
   this.txtMessage.TabIndex = 3;
   this.txtMessage.Text = "\"Please Wait...\"";
	  
   this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
   this.groupBox1.Controls.Add(this.txtMessage);
   this.groupBox1.Controls.Add(this.progressBar1);
   this.groupBox1.Location = new System.Drawing.Point(10, 1);
   this.groupBox1.Name = "groupBox1";
   this.groupBox1.Size = new System.Drawing.Size(427, 275);
   this.groupBox1.TabIndex = 4;
   this.groupBox1.TabStop = false;
	  
   this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
   this.ClientSize = new System.Drawing.Size(451, 245);
   this.ControlBox = false;
   this.Controls.Add(this.groupBox1);
   this.Controls.Add(this.button1);
   this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
   this.MinimizeBox = false;
   this.Name = "frmProgres";
   this.ShowInTaskbar = false;
   this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
   this.Text = "Please Wait ....";
   this.Closing += new System.ComponentModel.CancelEventHandler(this.frmProgres_Closing);
   this.Load += new System.EventHandler(this.frmProgres_Load);
   this.groupBox1.ResumeLayout(false);
   this.groupBox1.PerformLayout();
   this.ResumeLayout(false);
  }
  #endregion


  /// <summary>
  /// Setting true only sets the flag. Setting false waits 100 ms for the loop to see it, then
  /// aborts the thread, waits 200 ms and closes the form.
  /// </summary>
  public bool Run
  {
   set
   {
    bRun  = value ;
    Thread.Sleep(100) ;

    if(value == false)
    {
     thread.Abort();

     Thread.Sleep(200) ;
     Close() ;
    }
   }
   get 
   {
    return bRun ;
   }
  }


  //  This property provides a text field in the
  //  Progress Window.

  public string Message
  {
   set
   {
    string strText = value ;
    // Turns "Done\r\n" and "Failed\r\n" into trailing spaces, so the next status continues on the
    // same line, as with the status strings InitDevices sends.
    strText = strText.Replace("Failed\r\n", "Failed ");
    strText = strText.Replace("Done\r\n", "Done ");
    txtMessage.Text =strText;
    txtMessage.SelectionLength = 1 ;
    // Puts the caret on the last character so ScrollToCaret shows the newest line; an empty
    // string puts it at 0.
    txtMessage.SelectionStart = Math.Max(0, strText.Length - 1) ;
    txtMessage.ScrollToCaret() ;
    txtMessage.HideSelection = true ;
    button1.Focus();
    this.Update() ;
   }
   get
   {
    return txtMessage.Text ;
   }
  }

  /// <summary>
  /// Clearing bRun lets the worker loop end when the window closes some other way.
  /// </summary>
  private void frmProgres_Closing(object sender, System.ComponentModel.CancelEventArgs e)
  {
   ProgTimer.Enabled = false; 
   bRun = false; 

  }

  private void frmProgres_Load(object sender, System.EventArgs e)
  {
   StartThread() ;
  }

  private void button1_Click(object sender, System.EventArgs e)
  {
   Close() ;
  }


 }
}
