/*
 * A Windows Forms browser over a table of visited web pages. Each row holds the page title, the
 * URL, the machine, the user, the browser, a timestamp, the seconds spent and a red flag. On load
 * it reads a connection string and a screenshots folder from the registry, opens one database
 * connection, and fills the grid with every row. The connection is an OleDb, SQL Server or Oracle
 * connection, chosen from the text of the connection string. Run Query builds a filtered SELECT
 * from the inputs at the bottom, binding the typed values as parameters in the provider's
 * placeholder style. Moving between grid rows shows that visit's screenshot, and clicking the
 * thumbnail opens the image file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Data.SqlClient;
using DGVPrinterHelper;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.CompilerServices;

namespace Query
{
    [DesignerGenerated()]
    public partial class Form1 : Form
    {

        /// <summary>
        /// Registers the Load handler and builds appPath before InitializeComponent. Form1_Load
        /// later needs appPath for the default database path.
        /// </summary>
        public Form1()
        {
            Load += Form1_Load;
            // Always ends with a backslash, so a file name can be appended directly, as with
            // "urls.mdb".
            appPath = Application.StartupPath + "\\";
            // Assigning each control to its property runs that property's setter, which is what
            // hooks up the event handlers below.
            InitializeComponent();
        }

        //Required by the Windows Form Designer
        private IContainer components;
        /// <summary>
        /// Each provider has a connection, command and adapter. Only the set that matches the
        /// detected provider is ever created.
        /// </summary>
        private OleDbConnection dbConnection;
        private OleDbCommand dbCommand;
        private SqlConnection dbSqlConnection;
        private SqlCommand dbSqlCommand;
        private OracleConnection dbOracleConnection;
        private OracleCommand dbOracleCommand;
        /// <summary>
        /// Read from the registry in Form1_Load, or replaced by the default Access path when it is
        /// blank.
        /// </summary>
        private string conString;
        private OleDbDataAdapter adapter;
        private SqlDataAdapter adapterSQL;
        private OracleDataAdapter adapterOracle;
        private DataTable dt;
        /// <summary>
        /// Holds the last SELECT text. It is rebuilt from scratch on every Run Query.
        /// </summary>
        private string sql;
        /// <summary>
        /// At most one of these three flags is set, by Form1_Load on a successful connect.
        /// AddSqlValue and Button1_Click branch on them, treating "neither Access nor SQL" as
        /// Oracle.
        /// </summary>
        private bool dbAccess;
        private bool dbSQL;
        private bool dbOracle;
        private string appPath;
        /// <summary>
        /// After Form1_Load this ends in a backslash, so an empty registry value becomes a lone
        /// "\".
        /// </summary>
        private string screenshotsFolder;
        /// <summary>
        /// Set by dgv1_RowEnter even when no such file exists. PictureBox1_Click checks existence
        /// again before opening it.
        /// </summary>
        private string imageFile;
        /// <summary>
        /// Values for the query's placeholders, in the order their placeholders appear in the SQL
        /// text. AddSqlValue appends, and Button1_Click clears and then binds them.
        /// </summary>
        private List<object> sqlValues = new List<object>();

        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure the base form is disposed even if disposing the
            // component container throws.
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var dataGridViewCellStyle1 = new DataGridViewCellStyle();
            dgv1 = new DataGridView();
            Button1 = new Button();
            Label1 = new Label();
            TextBox1 = new TextBox();
            CheckBox1 = new CheckBox();
            Label2 = new Label();
            TextBox2 = new TextBox();
            Button2 = new Button();
            Label3 = new Label();
            TextBox3 = new TextBox();
            GroupBox1 = new GroupBox();
            CheckBox4 = new CheckBox();
            CheckBox3 = new CheckBox();
            CheckBox2 = new CheckBox();
            Button3 = new Button();
            Label4 = new Label();
            Label5 = new Label();
            TextBox4 = new TextBox();
            TextBox5 = new TextBox();
            Label6 = new Label();
            TextBox6 = new TextBox();
            PictureBox1 = new PictureBox();
            ToolTip1 = new ToolTip(this.components);
            WebBrowser1 = new WebBrowser();
            Label7 = new Label();
            TextBox7 = new TextBox();
            Label8 = new Label();
            TextBox8 = new TextBox();
            LinkLabel1 = new LinkLabel();
            ((ISupportInitialize)dgv1).BeginInit();
            GroupBox1.SuspendLayout();
            ((ISupportInitialize)PictureBox1).BeginInit();
            this.SuspendLayout();
            // 
            // dgv1
            // 
            dgv1.AllowUserToAddRows = false;
            dgv1.AllowUserToDeleteRows = false;
            dgv1.AllowUserToOrderColumns = true;
            dgv1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            dgv1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            dgv1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgv1.Location = new Point(12, 124);
            dgv1.Name = "dgv1";
            dgv1.Size = new Size(939, 362);
            dgv1.TabIndex = 0;
            // 
            // Button1
            // 
            _Button1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            _Button1.Location = new Point(852, 535);
            _Button1.Name = "Button1";
            _Button1.Size = new Size(99, 27);
            _Button1.TabIndex = 16;
            _Button1.Text = "&Run Query";
            _Button1.UseVisualStyleBackColor = true;
            // 
            // Label1
            // 
            _Label1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _Label1.AutoSize = true;
            _Label1.Location = new Point(12, 500);
            _Label1.Name = "Label1";
            _Label1.Size = new Size(48, 13);
            _Label1.TabIndex = 1;
            _Label1.Text = "Machine";
            // 
            // TextBox1
            // 
            _TextBox1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _TextBox1.Location = new Point(66, 500);
            _TextBox1.Name = "TextBox1";
            _TextBox1.Size = new Size(101, 20);
            _TextBox1.TabIndex = 2;
            // 
            // CheckBox1
            // 
            _CheckBox1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _CheckBox1.AutoSize = true;
            _CheckBox1.Location = new Point(392, 528);
            _CheckBox1.Name = "CheckBox1";
            _CheckBox1.Size = new Size(66, 17);
            _CheckBox1.TabIndex = 14;
            _CheckBox1.Text = "RedFlag";
            _CheckBox1.UseVisualStyleBackColor = true;
            // 
            // Label2
            // 
            _Label2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _Label2.AutoSize = true;
            _Label2.Location = new Point(172, 503);
            _Label2.Name = "Label2";
            _Label2.Size = new Size(53, 13);
            _Label2.TabIndex = 3;
            _Label2.Text = "Title LIKE";
            // 
            // TextBox2
            // 
            _TextBox2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _TextBox2.Location = new Point(231, 500);
            _TextBox2.Name = "TextBox2";
            _TextBox2.Size = new Size(134, 20);
            _TextBox2.TabIndex = 4;
            // 
            // Button2
            // 
            _Button2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            _Button2.Location = new Point(852, 496);
            _Button2.Name = "Button2";
            _Button2.Size = new Size(99, 27);
            _Button2.TabIndex = 15;
            _Button2.Text = "Restore &Defaults";
            _Button2.UseVisualStyleBackColor = true;
            // 
            // Label3
            // 
            _Label3.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _Label3.AutoSize = true;
            _Label3.Location = new Point(12, 562);
            _Label3.Name = "Label3";
            _Label3.Size = new Size(94, 13);
            _Label3.TabIndex = 5;
            _Label3.Text = "MM/DD/YYYY >=";
            // 
            // TextBox3
            // 
            _TextBox3.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _TextBox3.Location = new Point(112, 559);
            _TextBox3.Name = "TextBox3";
            _TextBox3.Size = new Size(70, 20);
            _TextBox3.TabIndex = 6;
            // 
            // GroupBox1
            // 
            _GroupBox1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _GroupBox1.Controls.Add(_CheckBox4);
            _GroupBox1.Controls.Add(_CheckBox3);
            _GroupBox1.Controls.Add(_CheckBox2);
            _GroupBox1.Location = new Point(371, 553);
            _GroupBox1.Name = "GroupBox1";
            _GroupBox1.Size = new Size(271, 45);
            _GroupBox1.TabIndex = 13;
            _GroupBox1.TabStop = false;
            _GroupBox1.Text = "Browser";
            // 
            // CheckBox4
            // 
            _CheckBox4.AutoSize = true;
            _CheckBox4.Checked = true;
            _CheckBox4.CheckState = CheckState.Checked;
            _CheckBox4.Location = new Point(193, 19);
            _CheckBox4.Name = "CheckBox4";
            _CheckBox4.Size = new Size(62, 17);
            _CheckBox4.TabIndex = 2;
            _CheckBox4.Text = "Chrome";
            _CheckBox4.UseVisualStyleBackColor = true;
            // 
            // CheckBox3
            // 
            _CheckBox3.AutoSize = true;
            _CheckBox3.Checked = true;
            _CheckBox3.CheckState = CheckState.Checked;
            _CheckBox3.Location = new Point(130, 19);
            _CheckBox3.Name = "CheckBox3";
            _CheckBox3.Size = new Size(57, 17);
            _CheckBox3.TabIndex = 1;
            _CheckBox3.Text = "Firefox";
            _CheckBox3.UseVisualStyleBackColor = true;
            // 
            // CheckBox2
            // 
            _CheckBox2.AutoSize = true;
            _CheckBox2.Checked = true;
            _CheckBox2.CheckState = CheckState.Checked;
            _CheckBox2.Location = new Point(21, 19);
            _CheckBox2.Name = "CheckBox2";
            _CheckBox2.Size = new Size(103, 17);
            _CheckBox2.TabIndex = 0;
            _CheckBox2.Text = "Internet Explorer";
            _CheckBox2.UseVisualStyleBackColor = true;
            // 
            // Button3
            // 
            _Button3.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            _Button3.Location = new Point(852, 572);
            _Button3.Name = "Button3";
            _Button3.Size = new Size(99, 27);
            _Button3.TabIndex = 17;
            _Button3.Text = "&Print Results";
            _Button3.UseVisualStyleBackColor = true;
            // 
            // Label4
            // 
            _Label4.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _Label4.AutoSize = true;
            _Label4.Location = new Point(389, 500);
            _Label4.Name = "Label4";
            _Label4.Size = new Size(64, 13);
            _Label4.TabIndex = 9;
            _Label4.Text = "Seconds >=";
            // 
            // Label5
            // 
            _Label5.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _Label5.AutoSize = true;
            _Label5.Location = new Point(500, 500);
            _Label5.Name = "Label5";
            _Label5.Size = new Size(64, 13);
            _Label5.TabIndex = 11;
            _Label5.Text = "Seconds <=";
            // 
            // TextBox4
            // 
            _TextBox4.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _TextBox4.Location = new Point(453, 500);
            _TextBox4.Name = "TextBox4";
            _TextBox4.Size = new Size(38, 20);
            _TextBox4.TabIndex = 10;
            _TextBox4.Text = "0";
            // 
            // TextBox5
            // 
            _TextBox5.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _TextBox5.Location = new Point(564, 500);
            _TextBox5.Name = "TextBox5";
            _TextBox5.Size = new Size(38, 20);
            _TextBox5.TabIndex = 12;
            _TextBox5.Text = "0";
            // 
            // Label6
            // 
            _Label6.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _Label6.AutoSize = true;
            _Label6.Location = new Point(173, 531);
            _Label6.Name = "Label6";
            _Label6.Size = new Size(55, 13);
            _Label6.TabIndex = 7;
            _Label6.Text = "URL LIKE";
            // 
            // TextBox6
            // 
            _TextBox6.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _TextBox6.Location = new Point(231, 526);
            _TextBox6.Name = "TextBox6";
            _TextBox6.Size = new Size(134, 20);
            _TextBox6.TabIndex = 8;
            // 
            // PictureBox1
            // 
            _PictureBox1.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _PictureBox1.BorderStyle = BorderStyle.Fixed3D;
            _PictureBox1.Location = new Point(648, 495);
            _PictureBox1.Name = "PictureBox1";
            _PictureBox1.Size = new Size(194, 103);
            _PictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            _PictureBox1.TabIndex = 18;
            _PictureBox1.TabStop = false;
            _ToolTip1.SetToolTip(_PictureBox1, "Click on image top open screenshot");
            // 
            // WebBrowser1
            // 
            _WebBrowser1.Location = new Point(14, 5);
            _WebBrowser1.MinimumSize = new Size(20, 20);
            _WebBrowser1.Name = "WebBrowser1";
            _WebBrowser1.Size = new Size(828, 105);
            _WebBrowser1.TabIndex = 19;
            // 
            // Label7
            // 
            _Label7.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _Label7.AutoSize = true;
            _Label7.Location = new Point(12, 533);
            _Label7.Name = "Label7";
            _Label7.Size = new Size(29, 13);
            _Label7.TabIndex = 20;
            _Label7.Text = "User";
            // 
            // TextBox7
            // 
            _TextBox7.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _TextBox7.Location = new Point(66, 528);
            _TextBox7.Name = "TextBox7";
            _TextBox7.Size = new Size(101, 20);
            _TextBox7.TabIndex = 21;
            // 
            // Label8
            // 
            _Label8.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _Label8.AutoSize = true;
            _Label8.Location = new Point(188, 562);
            _Label8.Name = "Label8";
            _Label8.Size = new Size(94, 13);
            _Label8.TabIndex = 22;
            _Label8.Text = "MM/DD/YYYY <=";
            // 
            // TextBox8
            // 
            _TextBox8.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            _TextBox8.Location = new Point(288, 562);
            _TextBox8.Name = "TextBox8";
            _TextBox8.Size = new Size(70, 20);
            _TextBox8.TabIndex = 23;
            // 
            // LinkLabel1
            // 
            _LinkLabel1.AutoSize = true;
            _LinkLabel1.Font = new Font("Microsoft Sans Serif", 10.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            _LinkLabel1.Location = new Point(857, 11);
            _LinkLabel1.MinimumSize = new Size(98, 17);
            _LinkLabel1.Name = "LinkLabel1";
            _LinkLabel1.Size = new Size(98, 17);
            _LinkLabel1.TabIndex = 24;
            _LinkLabel1.TabStop = true;
            _LinkLabel1.Text = "Remove Ads";
            // 
            // Form1
            // 
            AcceptButton = Button1;
            AutoScaleDimensions = new SizeF(6.0f, 13.0f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(963, 608);
            Controls.Add(_LinkLabel1);
            Controls.Add(_TextBox8);
            Controls.Add(_Label8);
            Controls.Add(_TextBox7);
            Controls.Add(_Label7);
            Controls.Add(_WebBrowser1);
            Controls.Add(_PictureBox1);
            Controls.Add(_TextBox6);
            Controls.Add(_Label6);
            Controls.Add(_TextBox5);
            Controls.Add(_TextBox4);
            Controls.Add(_Label5);
            Controls.Add(_Label4);
            Controls.Add(_Button3);
            Controls.Add(_GroupBox1);
            Controls.Add(_TextBox3);
            Controls.Add(_Label3);
            Controls.Add(_Button2);
            Controls.Add(_TextBox2);
            Controls.Add(_Label2);
            Controls.Add(_CheckBox1);
            Controls.Add(_TextBox1);
            Controls.Add(_Label1);
            Controls.Add(_Button1);
            Controls.Add(dgv1);
            MinimumSize = new Size(971, 635);
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Query URL Scanner Database";
            ((ISupportInitialize)dgv1).EndInit();
            GroupBox1.ResumeLayout(false);
            GroupBox1.PerformLayout();
            ((ISupportInitialize)PictureBox1).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DataGridView _dgv1;

        /// <summary>
        /// WithEvents-style property: the setter detaches the grid handlers from the old control
        /// before attaching them to the new one. Replacing the control never leaves handlers wired
        /// twice or on a stale control.
        /// </summary>
        internal virtual DataGridView dgv1
        {
            get { return _dgv1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_dgv1 != null)
                {
                    _dgv1.RowLeave -= dgv1_RowLeave;
                    _dgv1.RowEnter -= dgv1_RowEnter;
                    _dgv1.CellContentClick -= dgv1_CellContentClick;
                }

                _dgv1 = value;
                if (_dgv1 != null)
                {
                    _dgv1.RowLeave += dgv1_RowLeave;
                    _dgv1.RowEnter += dgv1_RowEnter;
                    _dgv1.CellContentClick += dgv1_CellContentClick;
                }
            }
        }

        private Button _Button1;

        /// <summary>
        /// The setter moves the Click handler to whichever button is assigned. Because Button1 is
        /// also the AcceptButton, Enter runs the query too.
        /// </summary>
        internal virtual Button Button1
        {
            get { return _Button1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button1 != null)
                {
                    _Button1.Click -= Button1_Click;
                }

                _Button1 = value;
                if (_Button1 != null)
                {
                    _Button1.Click += Button1_Click;
                }
            }
        }

        private Label _Label1;

        internal virtual Label Label1
        {
            get { return _Label1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label1 = value;
            }
        }

        private TextBox _TextBox1;

        internal virtual TextBox TextBox1
        {
            get { return _TextBox1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TextBox1 = value;
            }
        }

        private CheckBox _CheckBox1;

        internal virtual CheckBox CheckBox1
        {
            get { return _CheckBox1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _CheckBox1 = value;
            }
        }

        private Label _Label2;

        internal virtual Label Label2
        {
            get { return _Label2; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label2 = value;
            }
        }

        private TextBox _TextBox2;

        internal virtual TextBox TextBox2
        {
            get { return _TextBox2; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TextBox2 = value;
            }
        }

        private Button _Button2;

        internal virtual Button Button2
        {
            get { return _Button2; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button2 != null)
                {
                    _Button2.Click -= Button2_Click;
                }

                _Button2 = value;
                if (_Button2 != null)
                {
                    _Button2.Click += Button2_Click;
                }
            }
        }

        private Label _Label3;

        internal virtual Label Label3
        {
            get { return _Label3; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label3 = value;
            }
        }

        private TextBox _TextBox3;

        internal virtual TextBox TextBox3
        {
            get { return _TextBox3; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TextBox3 = value;
            }
        }

        private GroupBox _GroupBox1;

        internal virtual GroupBox GroupBox1
        {
            get { return _GroupBox1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _GroupBox1 = value;
            }
        }

        private CheckBox _CheckBox4;

        internal virtual CheckBox CheckBox4
        {
            get { return _CheckBox4; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _CheckBox4 = value;
            }
        }

        private CheckBox _CheckBox3;

        internal virtual CheckBox CheckBox3
        {
            get { return _CheckBox3; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _CheckBox3 = value;
            }
        }

        private CheckBox _CheckBox2;

        internal virtual CheckBox CheckBox2
        {
            get { return _CheckBox2; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _CheckBox2 = value;
            }
        }

        private Button _Button3;

        internal virtual Button Button3
        {
            get { return _Button3; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_Button3 != null)
                {
                    _Button3.Click -= Button3_Click;
                }

                _Button3 = value;
                if (_Button3 != null)
                {
                    _Button3.Click += Button3_Click;
                }
            }
        }

        private Label _Label4;

        internal virtual Label Label4
        {
            get { return _Label4; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label4 = value;
            }
        }

        private Label _Label5;

        internal virtual Label Label5
        {
            get { return _Label5; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label5 = value;
            }
        }

        private TextBox _TextBox4;

        /// <summary>
        /// Both TextChanged and LostFocus follow the control through this setter. LostFocus does
        /// the numeric cleanup.
        /// </summary>
        internal virtual TextBox TextBox4
        {
            get { return _TextBox4; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_TextBox4 != null)
                {
                    _TextBox4.TextChanged -= TextBox4_TextChanged;
                    _TextBox4.LostFocus -= TextBox4_LostFocus;
                }

                _TextBox4 = value;
                if (_TextBox4 != null)
                {
                    _TextBox4.TextChanged += TextBox4_TextChanged;
                    _TextBox4.LostFocus += TextBox4_LostFocus;
                }
            }
        }

        private TextBox _TextBox5;

        internal virtual TextBox TextBox5
        {
            get { return _TextBox5; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_TextBox5 != null)
                {
                    _TextBox5.TextChanged -= TextBox5_TextChanged;
                    _TextBox5.LostFocus -= TextBox5_LostFocus;
                }

                _TextBox5 = value;
                if (_TextBox5 != null)
                {
                    _TextBox5.TextChanged += TextBox5_TextChanged;
                    _TextBox5.LostFocus += TextBox5_LostFocus;
                }
            }
        }

        private Label _Label6;

        internal virtual Label Label6
        {
            get { return _Label6; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label6 = value;
            }
        }

        private TextBox _TextBox6;

        internal virtual TextBox TextBox6
        {
            get { return _TextBox6; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TextBox6 = value;
            }
        }

        private PictureBox _PictureBox1;

        /// <summary>
        /// Only Click does anything. DoubleClick is wired but its handler is empty.
        /// </summary>
        internal virtual PictureBox PictureBox1
        {
            get { return _PictureBox1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_PictureBox1 != null)
                {
                    _PictureBox1.DoubleClick -= PictureBox1_DoubleClick;
                    _PictureBox1.Click -= PictureBox1_Click;
                }

                _PictureBox1 = value;
                if (_PictureBox1 != null)
                {
                    _PictureBox1.DoubleClick += PictureBox1_DoubleClick;
                    _PictureBox1.Click += PictureBox1_Click;
                }
            }
        }

        private ToolTip _ToolTip1;

        internal virtual ToolTip ToolTip1
        {
            get { return _ToolTip1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _ToolTip1 = value;
            }
        }

        private WebBrowser _WebBrowser1;

        internal virtual WebBrowser WebBrowser1
        {
            get { return _WebBrowser1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _WebBrowser1 = value;
            }
        }

        private Label _Label7;

        internal virtual Label Label7
        {
            get { return _Label7; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label7 = value;
            }
        }

        private TextBox _TextBox7;

        internal virtual TextBox TextBox7
        {
            get { return _TextBox7; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TextBox7 = value;
            }
        }

        private Label _Label8;

        internal virtual Label Label8
        {
            get { return _Label8; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _Label8 = value;
            }
        }

        private TextBox _TextBox8;

        internal virtual TextBox TextBox8
        {
            get { return _TextBox8; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                _TextBox8 = value;
            }
        }

        private LinkLabel _LinkLabel1;

        internal virtual LinkLabel LinkLabel1
        {
            get { return _LinkLabel1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                if (_LinkLabel1 != null)
                {
                    _LinkLabel1.LinkClicked -= LinkLabel1_LinkClicked;
                }

                _LinkLabel1 = value;
                if (_LinkLabel1 != null)
                {
                    _LinkLabel1.LinkClicked += LinkLabel1_LinkClicked;
                }
            }
        }

        /// <summary>
        /// Runs once at startup. If it fails, the provider flags stay false and the grid stays
        /// unbound.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            WebBrowser1.ScriptErrorsSuppressed = true;
            WebBrowser1.AllowNavigation = true;
            WebBrowser1.ScrollBarsEnabled = false;
            // Loads the banner page into the embedded browser before any database work. Script
            // errors are suppressed and scroll bars are hidden.
            WebBrowser1.Navigate("http://ads.example/products.htm");
            try
            {
                // open connection
                Microsoft.Win32.RegistryKey settings = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\RC42369");
                // OpenSubKey returns null when the key does not exist. This call then throws
                // NullReferenceException, which the catch below turns into the exit path.
                conString = Conversions.ToString(settings.GetValue("ConnectionString", ""));
                screenshotsFolder = Conversions.ToString(settings.GetValue("ScreenshotsFolder", ""));
                if (!screenshotsFolder.EndsWith("\\"))
                {
                    screenshotsFolder += "\\";
                }

                settings.Close();
                // A blank or whitespace-only string falls back to an Access file named urls.mdb
                // beside the executable, with the user told which string is used.
                if (conString.Trim().Length == 0)
                {
                    conString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + appPath + "urls.mdb;User id=admin;Password=;";
                    Interaction.MsgBox("The connection string in the Window's Registry is blank. The following connection string will be used:\r\n" + conString + "\r\nUse the Configure URL Scanner program to set a connection string.", MsgBoxStyle.Information, "Missing Connection String");
                }

                // The startup query has no WHERE clause, so the grid shows every row, grouped by
                // machine and user with the newest first.
                sql = "SELECT Title,Url,User,Machine,Browser,TimeStamp,Seconds,RedFlag FROM Urls ORDER BY Machine,User,TimeStamp DESC";
                // Provider detection is a case-insensitive substring test; InStr returns 0 when
                // the text is absent. A Jet or ACE provider name selects OleDb, "Initial Catalog"
                // selects SqlClient, and anything else is treated as Oracle.
                if (Strings.InStr(conString, "Microsoft.Jet.OLEDB.4.0", CompareMethod.Text) != 0 || Strings.InStr(conString, "Microsoft.ACE.OLEDB.12.0", CompareMethod.Text) != 0)
                {
                    // MS Access database
                    dbConnection = new OleDbConnection(conString);
                    // The connection is opened here and stays open. Every later Run Query reuses
                    // it through a new adapter.
                    dbConnection.Open();
                    adapter = new OleDbDataAdapter(sql, dbConnection);
                    dt = new DataTable("Urls");
                    adapter.Fill(dt);
                    dbAccess = true;
                    Text = "Query URL Scanner MS Access Database";
                }
                else if (Strings.InStr(conString, "Initial Catalog", CompareMethod.Text) != 0)
                {
                    // SQL Server database
                    dbSqlConnection = new SqlConnection(conString);
                    dbSqlConnection.Open();
                    adapterSQL = new SqlDataAdapter(sql, dbSqlConnection);
                    dt = new DataTable("Urls");
                    adapterSQL.Fill(dt);
                    dbSQL = true;
                    Text = "Query URL Scanner MS SQL Server Database";
                }
                else
                {
                    // Oracle database
                    dbOracleConnection = new OracleConnection(conString);
                    dbOracleConnection.Open();
                    adapterOracle = new OracleDataAdapter(sql, dbOracleConnection);
                    dt = new DataTable("Urls");
                    adapterOracle.Fill(dt);
                    dbOracle = true;
                    Text = "Query URL Scanner Oracle Database";
                }

                // Binding builds the grid columns from the table. The Browser and Seconds lookups
                // below depend on those names being in the SELECT.
                dgv1.DataSource = dt;
                dgv1.Columns["Browser"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                dgv1.Columns["Seconds"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                dgv1.AlternatingRowsDefaultCellStyle.BackColor = Color.AliceBlue;
            }
            catch (Exception ex)
            {
                // Only the null-reference case shuts the program down. Every other error leaves the
                // form open with an empty grid.
                if (ex is NullReferenceException)
                {
                    Interaction.MsgBox("Please run the program Configure URL Scanner (CONFIGURE.EXE) to establish a connection with a database before running this application.", MsgBoxStyle.Exclamation, null);
                    Application.Exit();
                }
                else
                {
                    Interaction.MsgBox("Unable to connect to database due to error: " + ex.Message, MsgBoxStyle.Exclamation, "Error");
                }
            }

        }

        private string AddSqlValue(object value)
        {
            // adds a query parameter and returns its placeholder
            sqlValues.Add(value);
            if (dbAccess)
            {
                return "?";
            }
            else if (dbSQL)
            {
                return "@p" + (sqlValues.Count - 1);
            }

            return ":p" + (sqlValues.Count - 1);
        }

        /// <summary>
        /// Builds "SELECT ... WHERE " and appends "condition AND " for each filled input, then
        /// trims the tail. User text goes in only as parameters. The RedFlag, Browser and Seconds
        /// conditions are literal SQL text.
        /// </summary>
        private void Button1_Click(object sender, EventArgs e)
        {
            // Query
            try
            {
                // setup sql statement
                sqlValues.Clear();
                // Clearing sqlValues before building keeps placeholder indexes starting at 0 for
                // this query.
                sql = "SELECT Title,Url,User,Machine,Browser,TimeStamp,Seconds,RedFlag FROM Urls WHERE ";
                // Inputs are trimmed, so whitespace-only text counts as empty and adds no
                // condition.
                if (TextBox1.Text.Trim().Length != 0)
                {
                    // machine name
                    sql += "Machine = " + AddSqlValue(TextBox1.Text.Trim()) + " AND ";
                }

                if (TextBox7.Text.Trim().Length != 0)
                {
                    // user name
                    sql += "User = " + AddSqlValue(TextBox7.Text.Trim()) + " AND ";
                }

                if (CheckBox1.Checked)
                {
                    // redflag
                    sql += "RedFlag = -1 AND ";
                }

                // The value is bound as typed, with no wildcards added. A match on part of a title
                // needs the user's own LIKE wildcards.
                if (TextBox2.Text.Trim().Length != 0)
                {
                    // title like
                    sql += "Title LIKE " + AddSqlValue(TextBox2.Text.Trim()) + " AND ";
                }

                if (TextBox6.Text.Trim().Length != 0)
                {
                    // url like
                    sql += "Url LIKE " + AddSqlValue(TextBox6.Text.Trim()) + " AND ";
                }

                // The start date applies only if it is non-empty, contains "/", passes IsDate and
                // splits into exactly three parts. The parts are read as month/day/year, so
                // parts[2] is the year, parts[0] the month and parts[1] the day.
                if (TextBox3.Text.Trim().Length != 0 && TextBox3.Text.Contains("/") && Information.IsDate(TextBox3.Text.Trim()))
                {
                    // date >=
                    string[] dateParts = Strings.Split(TextBox3.Text.Trim(), "/");
                    if (dateParts.Length == 3)
                    {
                        // has mm/dd/yyyy
                        string d1 = "(TimeStamp >= " + AddSqlValue(DateAndTime.DateSerial(Conversions.ToInteger(dateParts[2]), Conversions.ToInteger(dateParts[0]), Conversions.ToInteger(dateParts[1]))) + ")";
                        // The end date is checked only inside a valid start date, so an end date
                        // typed alone adds no condition.
                        if (TextBox8.Text.Trim().Length != 0)
                        {
                            //  date <=
                            if (TextBox8.Text.Contains("/"))
                            {
                                if (Information.IsDate(TextBox8.Text.Trim()))
                                {
                                    dateParts = Strings.Split(TextBox8.Text.Trim(), "/");
                                    if (dateParts.Length == 3)
                                    {
                                        // has mm/dd/yyyy; before the next day, so the whole end day counts
                                        string d2 = "(TimeStamp < " + AddSqlValue(DateAndTime.DateSerial(Conversions.ToInteger(dateParts[2]), Conversions.ToInteger(dateParts[0]), Conversions.ToInteger(dateParts[1]) + 1)) + ")";
                                        // DateSerial rolls over an out-of-range day: day 31 of a
                                        // 31-day month plus one becomes the first of the next
                                        // month. The "<" bound therefore includes every time on
                                        // the end day.
                                        d1 = d1 + " AND " + d2;
                                    }
                                }
                            }
                        }

                        // Both date conditions are already parenthesised and joined, so they enter
                        // the WHERE list as one term.
                        sql = sql + d1 + " AND ";
                    }
                }

                // CheckBox2 adds 1, CheckBox3 adds 2 and CheckBox4 adds 3. All three are checked
                // by default, so a default query still has a Browser condition.
                if (CheckBox2.Checked || CheckBox3.Checked || CheckBox4.Checked)
                {
                    // browser
                    sql += "Browser IN(";
                    if (CheckBox2.Checked)
                    {
                        sql += "1,";
                    }

                    if (CheckBox3.Checked)
                    {
                        sql += "2,";
                    }

                    if (CheckBox4.Checked)
                    {
                        sql += "3";
                    }

                    sql += ") AND ";
                    // Removes the dangling comma left when CheckBox4 is unchecked. With only
                    // CheckBox2 and CheckBox3 checked, "IN(1,2,)" becomes "IN(1,2)". No other ",)"
                    // can occur in the text, because user values are placeholders.
                    sql = Strings.Replace(sql, ",)", ")");
                }

                // A value of 0 means "no bound". With 10 and 60 this appends "Seconds BETWEEN 10
                // AND 60" (inclusive); with only TextBox4 = 5 it appends "Seconds >= 5".
                // Non-numeric text makes ToInteger throw, and the catch below reports it.
                if (Conversions.ToInteger(TextBox4.Text) > 0 && Conversions.ToInteger(TextBox5.Text) > 0)
                {
                    // duration based on seconds
                    sql += "Seconds BETWEEN " + TextBox4.Text.Trim() + " AND " + TextBox5.Text.Trim();
                }

                else if (Conversions.ToInteger(TextBox4.Text) > 0)
                {
                    sql += "Seconds >= " + TextBox4.Text.Trim();
                }
                else if (Conversions.ToInteger(TextBox5.Text) > 0)
                {
                    sql += "Seconds <= " + TextBox5.Text.Trim();
                }

                // The Seconds clause is appended without a trailing " AND ", so this strip applies
                // only when it was absent. "... WHERE Machine = ? AND " loses its last five
                // characters.
                if (sql.EndsWith(" AND "))
                {
                    // " AND " is five characters long.
                    sql = sql.Remove(sql.Length - 5);
                }
                else if (sql.EndsWith(" WHERE "))
                {
                    // no selections
                    sql = sql.Remove(sql.Length - 7);
                }

                // The same ordering as the startup query.
                sql += " ORDER BY Machine,User,TimeStamp DESC";
                // search database
                if (dbAccess)
                {
                    // A new adapter is built on the connection opened in Form1_Load. If Load never
                    // connected, that connection field is still null and Fill fails into the
                    // catch.
                    adapter = new OleDbDataAdapter(sql, dbConnection);
                }
                else if (dbSQL)
                {
                    adapterSQL = new SqlDataAdapter(sql, dbSqlConnection);
                }
                else
                {
                    adapterOracle = new OracleDataAdapter(sql, dbOracleConnection);
                }

                // Binds the values in list order. For Access the "p" names are only labels,
                // because OleDb matches "?" markers by position. For SQL Server and Oracle the
                // names match the "@pN" and ":pN" markers from AddSqlValue.
                for (int i = 0; i < sqlValues.Count; i++)
                {
                    if (dbAccess)
                    {
                        adapter.SelectCommand.Parameters.AddWithValue("p" + i, sqlValues[i]);
                    }
                    else if (dbSQL)
                    {
                        adapterSQL.SelectCommand.Parameters.AddWithValue("@p" + i, sqlValues[i]);
                    }
                    else
                    {
                        // Mono's OracleClient has no AddWithValue; this is the same call.
                        adapterOracle.SelectCommand.Parameters.Add(new OracleParameter("p" + i, sqlValues[i]));
                    }
                }

                // A fresh table is filled before rebinding. If Fill throws, the grid keeps showing
                // the previous results.
                dt = new DataTable("Urls");
                if (dbAccess)
                {
                    adapter.Fill(dt);
                }
                else if (dbSQL)
                {
                    adapterSQL.Fill(dt);
                }
                else
                {
                    adapterOracle.Fill(dt);
                }

                dgv1.DataSource = dt;
            }
            catch (Exception ex)
            {
                // Any failure while building, binding or filling ends up here, and the grid is
                // left unchanged.
                Interaction.MsgBox(ex.Message, MsgBoxStyle.Exclamation, "Error");
            }

        }

        /// <summary>
        /// Puts every filter back to the state InitializeComponent gives it, with all browsers
        /// checked and both Seconds bounds at "0". It does not rerun the query.
        /// </summary>
        private void Button2_Click(object sender, EventArgs e)
        {
            // default
            TextBox1.Text = "";
            TextBox2.Text = "";
            TextBox3.Text = "";
            TextBox6.Text = "";
            TextBox7.Text = "";
            TextBox8.Text = "";
            CheckBox1.Checked = false;
            CheckBox2.Checked = true;
            CheckBox3.Checked = true;
            CheckBox4.Checked = true;
            TextBox4.Text = "0";
            TextBox5.Text = "0";
        }

        /// <summary>
        /// Val reads the leading number and ignores the rest, so "12abc" becomes "12" and "abc"
        /// becomes "0". This keeps the box convertible for Button1_Click's ToInteger.
        /// </summary>
        private void TextBox4_LostFocus(object sender, EventArgs e)
        {
            TextBox4.Text = Conversions.ToString(Conversion.Val(TextBox4.Text));
        }

        private void TextBox4_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The same normalisation as TextBox4, for the upper Seconds bound.
        /// </summary>
        private void TextBox5_LostFocus(object sender, EventArgs e)
        {
            TextBox5.Text = Conversions.ToString(Conversion.Val(TextBox5.Text));
        }

        private void TextBox5_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows a print preview of the grid as it is displayed, including column order and sort.
        /// </summary>
        private void Button3_Click(object sender, EventArgs e)
        {
            // Print
            if (dgv1.RowCount == 0)
            {
                // An empty grid produces no preview.
                return;
            }

            try
            {
                var prn = new DGVPrinter();
                prn.Title = "URL Scanner Report";
                prn.PageNumbers = true;
                prn.PageNumberInHeader = false;
                prn.PorportionalColumns = true;
                prn.HeaderCellAlignment = StringAlignment.Near;
                prn.Footer = "Northwind Labs";
                prn.FooterSpacing = 15;
                // The preview dialog also lets the user print. The settings above are applied
                // before it opens.
                prn.PrintPreviewDataGridView(dgv1);
            }
            catch (Exception ex)
            {
                Interaction.MsgBox(ex.Message, MsgBoxStyle.Exclamation, "Error");
            }

        }

        private void dgv1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Opens the current row's screenshot with the program associated with .jpg files. A
        /// missing file does nothing, and any error from starting it is ignored.
        /// </summary>
        private void PictureBox1_Click(object sender, EventArgs e)
        {
            try
            {
                if (System.IO.File.Exists(imageFile))
                {
                    Process.Start(imageFile);
                }
            }
            catch (Exception)
            {
            }

        }

        private void PictureBox1_DoubleClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs each time a row becomes current, including when the grid is first bound. A null,
        /// non-date or missing cell makes GetJPGname throw, and the empty catch ignores it.
        /// </summary>
        private void dgv1_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                imageFile = GetJPGname(e.RowIndex);
                // When the file is missing, the thumbnail keeps showing the previous image while
                // imageFile already names the new row.
                if (System.IO.File.Exists(imageFile))
                {
                    PictureBox1.ImageLocation = imageFile;
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// The screenshot of a visit is Machine_User_yyyyMMddHHmmss.jpg in the screenshots folder,
        /// read from the grid's row so a sorted grid still picks the right file. "\" becomes the
        /// system's separator, which changes nothing on Windows.
        /// </summary>
        private string GetJPGname(int rowIndex)
        {
            // Reads the row by its display index, so the values come from what is shown, not from
            // the DataTable's order.
            DataGridViewRow row = dgv1.Rows[rowIndex];
            // The timestamp becomes a 14-digit stamp with no separators. Cell values are converted
            // with VB rules, so a DBNull in Machine or User becomes an empty string.
            string jpgName = screenshotsFolder + Conversions.ToString(row.Cells["Machine"].Value) + "_" + Conversions.ToString(row.Cells["User"].Value) + "_" + Conversions.ToDate(row.Cells["TimeStamp"].Value).ToString("yyyyMMddHHmmss") + ".jpg";
            return jpgName.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        private void dgv1_RowLeave(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Two prompts in sequence. Declining the first does nothing; on the second, Yes picks the
        /// single-user purchase page and No picks the site-license page.
        /// </summary>
        private void LinkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (Interaction.MsgBox("For a small fee of $9.95 you can receive a version of URL Scanner which does not have ads on the screen.\r\n" + "Benefits: Queries run much faster and fill entire screen. Do you want to purchase now?", MsgBoxStyle.Question | MsgBoxStyle.YesNo, "Remove Ads Confirmation") == MsgBoxResult.Yes)
            {
                string url;
                if (Interaction.MsgBox("Click the 'Yes' button to purchase a single user license for $9.95, otherwise click the 'No' button to purchase a site license " + "(over 10 users) for only $99.95." + "\r\n" + "After purchasing you will receive the ad-free version of URL Scanner within one day.", MsgBoxStyle.YesNo, "Purchase Confirmation") == MsgBoxResult.Yes)
                {
                    // small fee
                    url = "https://www.paypal.com/xclick/business=sales%40vendor.example&item_name=URL+Scanner+Single+User+License&amount=9.95";
                }
                else
                {
                    // site license
                    url = "https://www.paypal.com/xclick/business=sales%40vendor.example&item_name=URL+Scanner+Site+License&amount=99.95";
                }

                // Starting a URL hands it to the system's default browser.
                Process.Start(url);
            }
        }
    }
}
