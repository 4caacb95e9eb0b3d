/*
 * Imports a binary archive of patient reports into the SQLite database through a small WinForms
 * screen. Browse picks the file and reveals Import, which runs processFile on the UI thread and
 * keeps the window responsive only through Application.DoEvents after each record. processFile
 * first counts STX bytes to size the progress bar. It then reads length-prefixed records one after
 * another, slices fixed columns and draw times from each, and hands the embedded document bytes to
 * Database.InsertNewPatient. The shared state field tracks the run, so form_Closing can refuse to
 * close mid-import and Save_Click can choose the final button text.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace PAInquiry
{
    public class CopyDBForm : System.Windows.Forms.Form
    {
        private const int BYTESPERRECORD = 5000;
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Button btn_cancel;
        private Button btn_Browse;
        private OpenFileDialog BrowsedbFile;
        private TextBox tb_dbfile;
        private Button btn_Save;
        private Label label2;
        /// <summary>
        /// Records inserted so far; it drives the progress bar and becomes the count passed to
        /// InitializeDB.
        /// </summary>
        private int recordcounter;
        /// <summary>
        /// Import phase: 0 before any run, 1 while processFile reads records, 2 after the count row
        /// is written, 4 after any failure.
        /// </summary>
        public int state;
        private ProgressBar progressBar1;
        private Label label3;
        /// <summary>
        /// Column values of the current record, indexed by the constants declared in processFile;
        /// all eight slots are overwritten for every record.
        /// </summary>
        private string[] info = new String[8];
        private Label lbl_finished;
        private Button btn_Done;

        public CopyDBForm()
        {
            InitializeComponent();
        }
       
        private void Browse_Click(object sender, EventArgs e)
        {
            
            BrowsedbFile.Title = "Patient Archive File";

            DialogResult result = BrowsedbFile.ShowDialog();
            if (result == DialogResult.OK)
            {
                tb_dbfile.Text = BrowsedbFile.FileName;
                // Import stays hidden until a file is chosen, but processFile uses whatever text
                // the path box holds when Import is pressed.
                btn_Save.Visible = true;
            }
        }

        private void Save_Click(object sender, EventArgs e)
        {
            processFile(tb_dbfile.Text);
            
            btn_Browse.Visible = false;
            btn_cancel.Visible = false;
            btn_Save.Visible = false;
            // processFile always leaves state at 2 or 4; on a failure the button text drops its
            // completion line.
            if (state == 2) { btn_Done.Visible = true; }
            else
            {
                btn_Done.Text = "Return to Application";
                btn_Done.Visible = true;
            }
        }

        private void Done_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            // Exits the whole application, not only this form.
            System.Windows.Forms.Application.Exit();
        }

        private void processFile(string filename)
        {
            const int PID = 0;
            const int FNAME = 1;
            const int LNAME = 2;
            const int MI = 3;
            const int DOB = 4;
            const int TOB = 5;
            const int REPORTTYPE = 6;
            const int CONFIDENTIAL = 7;
            
            int number_nuclides;
            byte[] bytes;
            
            Database dbObj = new Database();
            btn_cancel.Enabled = false;
            btn_Save.Enabled = false;
            FileStream fs = null;
        
            try
            {
                // fixed block data structure
                int maxrecords;

                // An empty path is rejected here; a path that does not exist fails inside
                // GetMaxRecords with the file system's message instead.
                if (filename.Length > 0)
                {
                    // The file is read twice: once here to estimate the record count, then record
                    // by record below.
                    maxrecords = GetMaxRecords(filename);
                    progressBar1.Maximum = maxrecords;
                    progressBar1.Minimum = 0;
                    fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    String msg = String.Format("Cannot open or find the file {0} to import", filename);
                    throw new ArgumentException(msg);
                }

                BinaryReader br = new BinaryReader(fs, new System.Text.ASCIIEncoding());

                state = 1;
                while (true)
                {
                    bytes = null;

                    // read STX and next 6 for body lenght
                    readBytes(out bytes, 7, br);
                    // ReadBytes returns an empty array at end of stream, the loop's only normal
                    // exit; a partial header shorter than 7 bytes fails at the substring read
                    // below instead.
                    if (bytes.Length == 0)
                    {
                        fs.Close();
                        progressBar1.Value = progressBar1.Maximum;

                        // The count row is written only after every record is inserted; if it
                        // fails, state becomes 4 even though the reports are already stored.
                        if (dbObj.InitializeDB(recordcounter))
                        {
                            lbl_finished.Text = String.Format("Import of Archive Reports Complete! {0} reports imported.", recordcounter);
                            state = 2;
                            return;
                        }
                        else
                        {
                            throw new Exception(dbObj.dbError);
                        }                     
                    }
                    string strlen = System.Text.ASCIIEncoding.ASCII.GetString(bytes, 1, 6);
                    // The length field counts the whole record; subtracting the 7 bytes already
                    // read leaves the body still ending in the ETX, which the scan below finds.
                    // Non-digit text here throws and ends the import.
                    int byteslen = Convert.ToInt32(strlen) - 7;  // don't count length field or the STX already read
                    // read off body
                    readBytes(out bytes, byteslen, br);

                    // convert variable columns
                    info[PID] = System.Text.ASCIIEncoding.ASCII.GetString(bytes, 0, 20);
                    info[LNAME] = System.Text.ASCIIEncoding.ASCII.GetString(bytes, 20, 30);
                    info[FNAME] = System.Text.ASCIIEncoding.ASCII.GetString(bytes, 50, 30);
                    info[MI] = System.Text.ASCIIEncoding.ASCII.GetString(bytes, 80, 1);
                    info[DOB] = System.Text.ASCIIEncoding.ASCII.GetString(bytes, 81, 10);
                    info[TOB] = System.Text.ASCIIEncoding.ASCII.GetString(bytes, 91, 8);
                    // A report-type character of "0" becomes "S"; any other character becomes "C".
                    info[REPORTTYPE] = (System.Text.ASCIIEncoding.ASCII.GetString(bytes, 99, 1)== "0" ? "S" : "C");
                    info[CONFIDENTIAL] = System.Text.ASCIIEncoding.ASCII.GetString(bytes, 100, 1);
                    
                    // Two ASCII digits give the draw count, so at most 99 draws, each taking 18
                    // bytes (10 for a date, 8 for a time) from offset 103. With 3 draws the scan
                    // ends at 103 + 3 × 18 = 157, where the document bytes begin.
                    number_nuclides = Convert.ToInt32(System.Text.ASCIIEncoding.ASCII.GetString(bytes, 101, 2));
                    string[,] draw = new string[number_nuclides, 2];
                    int scanoffset = 103;
                    for (int z = 0; z < number_nuclides; z++)
                    {
                        draw[z, 0] = new System.Text.ASCIIEncoding().GetString(bytes, scanoffset, 10);
                        draw[z, 1] = System.Text.ASCIIEncoding.ASCII.GetString(bytes, scanoffset + 10, 8);
                        scanoffset = scanoffset + 18;
                    }

                    // find the ETX for the length
                    int etx = -1;
                    // The search starts after the draw fields, so a 0x03 inside the fixed columns
                    // is not taken for the end marker.
                    for (int i = scanoffset; i < bytes.Length; i++)
                    {
                        if (bytes[i] == 0x03)
                        {
                            etx = i;
                            break;
                        }
                    }
                    if (etx == -1)
                    {
                        String msg = "Input file has a corruption, missing ETX";
                        throw new ArgumentException(msg);
                    }

                    // The document runs from scanoffset up to, but not including, the ETX; an ETX
                    // at 4992 with scanoffset 157 gives 4835 bytes.
                    int pdfcounter = etx - scanoffset;
                    lbl_finished.Text = String.Format("Addint PID {0} to Database", info[PID]);
                    lbl_finished.Visible = true;

                    // A record whose insert fails stops the import with the database's message.
                    if (dbObj.InsertNewPatient(bytes, scanoffset, pdfcounter, info, draw, number_nuclides) == -1)
                        throw new Exception(dbObj.dbError);
                    recordcounter++;
                    // update progress bar if less than its max.
                    if (recordcounter < progressBar1.Maximum)
                    {
                        progressBar1.Value = recordcounter;
                    }
                    // Lets the window repaint and handle input between records; a close request
                    // arriving here is refused by form_Closing while state is 1.
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error in one record, ends the whole import;
                // records committed before it stay in the database.
                state = 4;
                if (fs != null) fs.Close();
                MessageBox.Show(ex.Message);
            }
        
        }

        private void readBytes(out byte[] chunk, int size, BinaryReader br)
        {
            // Returns fewer bytes than requested when the stream ends early and none at end of
            // stream; callers see this through the array length or a later index failure.
            chunk = br.ReadBytes(size);
        } 

        private int GetMaxRecords(string filename)
        {
            byte[] current = new byte[1];
            int offset = 0;
            int counter = 0;
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            // Counts every 0x02 byte, including any inside document bodies, so the total can
            // exceed the real record count; processFile uses it only to scale the progress bar.
            while (fs.Read(current, offset, 1) > 0)
            {
                if (current[0] == 0x02) counter++;
            }
            fs.Close();
            return (counter);
        }

        private void form_Closing(object sender, FormClosingEventArgs e)
        {
            // Blocks every close, including the Done button and the window's close box, while
            // processFile is still running.
            if (state == 1)
            {
                MessageBox.Show("Currently Processing Import, you cannot exit");
                e.Cancel = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CopyDBForm));
            this.label1 = new System.Windows.Forms.Label();
            this.btn_cancel = new System.Windows.Forms.Button();
            this.btn_Browse = new System.Windows.Forms.Button();
            this.BrowsedbFile = new System.Windows.Forms.OpenFileDialog();
            this.tb_dbfile = new System.Windows.Forms.TextBox();
            this.btn_Save = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label3 = new System.Windows.Forms.Label();
            this.lbl_finished = new System.Windows.Forms.Label();
            this.btn_Done = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 35);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(721, 64);
            this.label1.TabIndex = 0;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // btn_cancel
            // 
            this.btn_cancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_cancel.BackgroundImage")));
            this.btn_cancel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_cancel.Location = new System.Drawing.Point(709, 353);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_cancel.TabIndex = 1;
            this.btn_cancel.Text = "Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // btn_Browse
            // 
            this.btn_Browse.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_Browse.BackgroundImage")));
            this.btn_Browse.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Browse.Location = new System.Drawing.Point(660, 168);
            this.btn_Browse.Name = "btn_Browse";
            this.btn_Browse.Size = new System.Drawing.Size(75, 23);
            this.btn_Browse.TabIndex = 2;
            this.btn_Browse.Text = "Browse";
            this.btn_Browse.UseVisualStyleBackColor = true;
            this.btn_Browse.Click += new System.EventHandler(this.Browse_Click);
            // 
            // BrowsedbFile
            // 
            this.BrowsedbFile.FileName = "openFileDialog1";
            // 
            // tb_dbfile
            // 
            this.tb_dbfile.BackColor = System.Drawing.Color.LightCyan;
            this.tb_dbfile.Location = new System.Drawing.Point(99, 170);
            this.tb_dbfile.Name = "tb_dbfile";
            this.tb_dbfile.Size = new System.Drawing.Size(519, 20);
            this.tb_dbfile.TabIndex = 3;
            // 
            // btn_Save
            // 
            this.btn_Save.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btn_Save.BackgroundImage")));
            this.btn_Save.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Save.Location = new System.Drawing.Point(662, 232);
            this.btn_Save.Name = "btn_Save";
            this.btn_Save.Size = new System.Drawing.Size(75, 23);
            this.btn_Save.TabIndex = 4;
            this.btn_Save.Text = "Import";
            this.btn_Save.UseVisualStyleBackColor = true;
            this.btn_Save.Visible = false;
            this.btn_Save.Click += new System.EventHandler(this.Save_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(96, 145);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(380, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Enter the path and file name of the file you created with PAExport";
            // 
            // progressBar1
            // 
            this.progressBar1.BackColor = System.Drawing.Color.LightCyan;
            this.progressBar1.Location = new System.Drawing.Point(54, 292);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(564, 23);
            this.progressBar1.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(51, 264);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 17);
            this.label3.TabIndex = 7;
            this.label3.Text = "Progress";
            // 
            // lbl_finished
            // 
            this.lbl_finished.AutoSize = true;
            this.lbl_finished.BackColor = System.Drawing.Color.Transparent;
            this.lbl_finished.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_finished.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.lbl_finished.Location = new System.Drawing.Point(51, 341);
            this.lbl_finished.Name = "lbl_finished";
            this.lbl_finished.Size = new System.Drawing.Size(41, 13);
            this.lbl_finished.TabIndex = 8;
            this.lbl_finished.Text = "label4";
            this.lbl_finished.Visible = false;
            // 
            // btn_Done
            // 
            this.btn_Done.BackgroundImage = global::PAInquiry.Properties.Resources.Background;
            this.btn_Done.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btn_Done.Location = new System.Drawing.Point(669, 22);
            this.btn_Done.Name = "btn_Done";
            this.btn_Done.Size = new System.Drawing.Size(115, 53);
            this.btn_Done.TabIndex = 9;
            this.btn_Done.Text = "Import Complete\r\nReturn to Application";
            this.btn_Done.UseVisualStyleBackColor = true;
            this.btn_Done.Visible = false;
            this.btn_Done.Click += new System.EventHandler(this.Done_Click);
            // 
            // CopyDBForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::PAInquiry.Properties.Resources.Background;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(819, 403);
            this.Controls.Add(this.btn_Done);
            this.Controls.Add(this.lbl_finished);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btn_Save);
            this.Controls.Add(this.tb_dbfile);
            this.Controls.Add(this.btn_Browse);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.label1);
            this.Name = "CopyDBForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Patient Archive Inquiry - Database Initialization";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.form_Closing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }    
}
