namespace Revit.SDK.IXRARIX.Toolbar
{
	partial class AboutIXRARIXToolbar
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( AboutIXRARIXToolbar ) );
			this.btnAdvanced = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.btnSupportInfo = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnHelp = new System.Windows.Forms.Button();
			this.btnVEPrefs = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnAdvanced
			// 
			this.btnAdvanced.Location = new System.Drawing.Point( 7, 69 );
			this.btnAdvanced.Name = "btnAdvanced";
			this.btnAdvanced.Size = new System.Drawing.Size( 133, 24 );
			this.btnAdvanced.TabIndex = 1;
			this.btnAdvanced.Text = "Export Settings";
			this.btnAdvanced.UseVisualStyleBackColor = true;
			this.btnAdvanced.Click += new System.EventHandler( this.btnAdvanced_Click );
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point( 12, 40 );
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size( 128, 13 );
			this.label2.TabIndex = 4;
			this.label2.Text = "Copyright © IXRARIX Ltd 2016";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point( 12, 18 );
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size( 63, 13 );
			this.label1.TabIndex = 5;
			this.label1.Text = "IXRARIX Toolbar";
			// 
			// btnSupportInfo
			// 
			this.btnSupportInfo.Location = new System.Drawing.Point( 7, 129 );
			this.btnSupportInfo.Name = "btnSupportInfo";
			this.btnSupportInfo.Size = new System.Drawing.Size( 133, 24 );
			this.btnSupportInfo.TabIndex = 2;
			this.btnSupportInfo.Text = "Support Info";
			this.btnSupportInfo.UseVisualStyleBackColor = true;
			this.btnSupportInfo.Click += new System.EventHandler( this.btnSupportInfo_Click );
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point( 65, 196 );
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size( 75, 24 );
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler( this.btnOK_Click );
			// 
			// btnHelp
			// 
			this.btnHelp.Location = new System.Drawing.Point( 7, 159 );
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Size = new System.Drawing.Size( 133, 24 );
			this.btnHelp.TabIndex = 6;
			this.btnHelp.Text = "Help";
			this.btnHelp.UseVisualStyleBackColor = true;
			this.btnHelp.Click += new System.EventHandler( this.btnHelp_Click );
			// 
			// btnVEPrefs
			// 
			this.btnVEPrefs.Location = new System.Drawing.Point( 7, 99 );
			this.btnVEPrefs.Name = "btnVEPrefs";
			this.btnVEPrefs.Size = new System.Drawing.Size( 133, 24 );
			this.btnVEPrefs.TabIndex = 7;
			this.btnVEPrefs.Text = "VE Import Settings";
			this.btnVEPrefs.UseVisualStyleBackColor = true;
			this.btnVEPrefs.Click += new System.EventHandler( this.btnVEPrefs_Click );
			// 
			// AboutIXRARIXToolbar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 148, 227 );
			this.Controls.Add( this.btnVEPrefs );
			this.Controls.Add( this.btnHelp );
			this.Controls.Add( this.btnOK );
			this.Controls.Add( this.btnSupportInfo );
			this.Controls.Add( this.label2 );
			this.Controls.Add( this.label1 );
			this.Controls.Add( this.btnAdvanced );
			this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutIXRARIXToolbar";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Settings";
			this.Load += new System.EventHandler( this.AboutIXRARIXToolbar_Load );
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		private System.Windows.Forms.Button btnAdvanced;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnSupportInfo;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnHelp;
		private System.Windows.Forms.Button btnVEPrefs;
	}
}
