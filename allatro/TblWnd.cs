/*
 * Displays a DataTable read-only in a grid under a title, with a subclass that only retitles it
 * for braking data.
 */
namespace allatro {
    using System;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Modal window that shows a data table of the current run in a grid, under the given title.
    /// </summary>
    public class TblWnd : System.Windows.Forms.Form {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.DataGrid dataGrid;
        private System.Windows.Forms.Button closeBtn;

        #region Windows Form Designer generated code
        private void InitializeComponent() {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.titleLabel = new System.Windows.Forms.Label();
            this.dataGrid = new System.Windows.Forms.DataGrid();
            this.closeBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // titleLabel
            // 
            this.titleLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.titleLabel.Location = new System.Drawing.Point(2, 2);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(236, 18);
            this.titleLabel.Text = "Data Table";
            // 
            // dataGrid
            // 
            this.dataGrid.Location = new System.Drawing.Point(0, 22);
            this.dataGrid.Name = "dataGrid";
            this.dataGrid.ReadOnly = true;
            this.dataGrid.RowHeadersVisible = false;
            this.dataGrid.Size = new System.Drawing.Size(240, 230);
            this.dataGrid.TabIndex = 0;
            // 
            // closeBtn
            // 
            this.closeBtn.Location = new System.Drawing.Point(84, 256);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(72, 22);
            this.closeBtn.TabIndex = 1;
            this.closeBtn.Text = "Close";
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // TblWnd
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 282);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.dataGrid);
            this.Controls.Add(this.closeBtn);
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Name = "TblWnd";
            this.Text = "Data Table";
            this.ResumeLayout(false);
        }
        #endregion

        public TblWnd() {
            InitializeComponent();
        }

        private void closeBtn_Click(object sender, EventArgs e) {
            Close();
        }

        public string title {
            get {
                return titleLabel.Text;
            }
            // Sets both the heading label and the window caption, while the getter reads only the
            // label.
            set {
                titleLabel.Text = value;
                this.Text = value;
            }
        }

        /// <summary>
        /// The table is shown as it is; the grid follows later changes to its rows.
        /// </summary>
        public DataTable dataTabel {
            get {
                // Null when no table has been set.
                return (DataTable)dataGrid.DataSource;
            }
            set {
                // Clearing first makes the grid drop its current binding, so assigning the same
                // table again still rebinds it.
                dataGrid.DataSource = null;
                dataGrid.DataSource = value;
            }
        }
    }

    /// <summary>
    /// The braking-mode table: the same window, one row every 0.1 s.
    /// </summary>
    public class BrakeData : TblWnd {
        /// <summary>
        /// Runs after the base constructor, so its title replaces the default caption in both the
        /// label and the window.
        /// </summary>
        public BrakeData() {
            this.Name = "BrakeData";
            this.title = "Braking Mode Data Table";
        }
    }
}
