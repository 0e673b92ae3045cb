/*
 * Shows a fixed-size dialog that lists the file version and folder of two program files. The
 * constructor builds the controls. InitializeListView then adds three columns, asks the native
 * library for a folder path, strips quotes from it and adds one row per file through
 * AddFileVersionAndPathToListView. A file whose version cannot be read is left out of the list.
 */
namespace Revit.SDK.IXRARIX.Toolbar
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class SupportInfo : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.ListView lstSupportInfo;

        /// <summary>
        /// Native entry that returns the folder path as a BSTR, which the marshaller turns into a
        /// managed string.
        /// </summary>
        [DllImport("modxapi.dll", EntryPoint = "GetFullVEPathname")]
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)]
        private static extern string _GetFullVEPathname();

        public SupportInfo()
        {
            InitializeComponent();
            this.InitializeListView();
        }

        private string GetFileVersion(FileVersionInfo fvi)
        {
            return (fvi.FileVersion);
        }

        /// <summary>
        /// Builds a row of file name, version and folder, joining the name to the folder by plain
        /// concatenation with no separator added. If GetVersionInfo throws, for example because the
        /// file is absent, the error goes to standard error and no row is added.
        /// </summary>
        private void AddFileVersionAndPathToListView(string pathName, string fileName)
        {
            string combinedName = pathName + fileName;

            try
            {
                System.Diagnostics.FileVersionInfo fvi;
                fvi = FileVersionInfo.GetVersionInfo(combinedName);
                string version = this.GetFileVersion(fvi);
                System.Windows.Forms.ListViewItem lsitem = new ListViewItem(fileName);
                System.Windows.Forms.ListViewItem.ListViewSubItem subversionitem = new ListViewItem.ListViewSubItem(lsitem, version);
                System.Windows.Forms.ListViewItem.ListViewSubItem subpathitem = new ListViewItem.ListViewSubItem(lsitem, pathName);
                lsitem.SubItems.Add(subversionitem);
                lsitem.SubItems.Add(subpathitem);
                this.lstSupportInfo.Items.Add(lsitem);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.ToString());
            }
        }

        private void InitializeListView()
        {
            // Column widths scale with the list font: at 9 points, (int)9 gives 90 pixels for File
            // and Version and 270 for Location.
            this.lstSupportInfo.Columns.Add("File", 10 * (int)this.lstSupportInfo.Font.SizeInPoints, System.Windows.Forms.HorizontalAlignment.Center);
            this.lstSupportInfo.Columns.Add("Version", 10 * (int)this.lstSupportInfo.Font.SizeInPoints, System.Windows.Forms.HorizontalAlignment.Center);
            this.lstSupportInfo.Columns.Add("Location", 30 * (int)this.lstSupportInfo.Font.SizeInPoints, System.Windows.Forms.HorizontalAlignment.Center);

            string fsDir = _GetFullVEPathname();
            // Quote marks become spaces and Trim then drops the ones at the ends, so a path
            // wrapped in quotes comes back bare.
            fsDir = fsDir.Replace('"', ' ');
            fsDir = fsDir.Trim();
            this.AddFileVersionAndPathToListView(fsDir, "iesoop.exe");
            this.AddFileVersionAndPathToListView(fsDir, "modx.ocx");
        }

        private void btnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void SupportInfo_Load(object sender, System.EventArgs e)
        {
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code



        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(SupportInfo));
            this.btnClose = new System.Windows.Forms.Button();
            this.lstSupportInfo = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            this.btnClose.Location = new System.Drawing.Point(338, 115);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            this.lstSupportInfo.Location = new System.Drawing.Point(12, 12);
            this.lstSupportInfo.Name = "lstSupportInfo";
            this.lstSupportInfo.Size = new System.Drawing.Size(405, 97);
            this.lstSupportInfo.TabIndex = 2;
            this.lstSupportInfo.UseCompatibleStateImageBehavior = false;
            this.lstSupportInfo.View = System.Windows.Forms.View.Details;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(429, 154);
            this.Controls.Add(this.lstSupportInfo);
            this.Controls.Add(this.btnClose);
            this.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SupportInfo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Support Info";
            this.Load += new System.EventHandler(this.SupportInfo_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
