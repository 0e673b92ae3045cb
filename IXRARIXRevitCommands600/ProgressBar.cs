/////////////////////////////////////////////////////////////////////////////
// ProgressBar.cs
//
// ProgressBar Class is used as an interface class.
// This class works as a ProgressBar dialog box
// which displays the progress status of the 
// sun view generation process
// 

using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Revit.SDK.IXRARIX.Toolbar
{
    /// <summary>
    /// Dialog with a Stop button, a progress bar and a status label; the caller sets the bar's
    /// position through SetProgress and reads it back through GetProgress and GetMaxProgress.
    /// </summary>
    public class ProgressBar : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;

        //Specifies the cancel button for the progress bar
        private System.Windows.Forms.Button btnCancel;

        // Current status of the progress bar
        private System.Windows.Forms.ProgressBar progCurrentStatus;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public ProgressBar()
        {
            // Set the position of the dialog in the middle of the screen and hide the control box.
            this.StartPosition		    = FormStartPosition.CenterScreen;
            // With no control box, the title bar shows no close button, so Stop is the on-screen
            // way to close the dialog.
            this.ControlBox            = false;
            InitializeComponent();

            
        }

        // Close form
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Let the ModX dll know we want to stop processing
            this.Invoke(new MethodInvoker(delegate() 
                {                     
				    // Invoke runs this delegate on the form's UI thread and waits for it to
				    // finish, so this call completes before Close runs.
				    ModXControl.DoVECalcs(ModxCalcType.SHOW_HTML_DLG);
                }
            ));

            this.Close();
        }

        
        public void SetProgress(int val)
        {
            // Only the upper bound is clamped: with the default Maximum of 100, a val of 150 sets
            // Value to 100. A value below Minimum is passed straight to Value, which throws
            // ArgumentOutOfRangeException.
            if (val > progCurrentStatus.Maximum)
            {
                progCurrentStatus.Value = progCurrentStatus.Maximum;
            }
            else
            {
                progCurrentStatus.Value = val;
            }
        }

        public int GetMaxProgress()
        {
            return progCurrentStatus.Maximum;
        }

        public int GetProgress()
        {
            return progCurrentStatus.Value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form's icon comes from this form's resource file.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressBar));
            this.btnCancel = new System.Windows.Forms.Button();
            this.progCurrentStatus = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(378, 12);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Stop";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // progCurrentStatus
            // 
            this.progCurrentStatus.Location = new System.Drawing.Point(12, 12);
            this.progCurrentStatus.Name = "progCurrentStatus";
            this.progCurrentStatus.Size = new System.Drawing.Size(342, 24);
            this.progCurrentStatus.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 59);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(154, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Processing data - please wait...";
            // 
            // ProgressBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(465, 101);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progCurrentStatus);
            this.Controls.Add(this.btnCancel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ProgressBar";
            this.Text = "Sun view generation";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
