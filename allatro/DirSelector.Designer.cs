namespace allatro{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.IO;

	partial class DirSelector {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing){
			if (disposing){
				if(components != null){
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor
		/// </summary>
		private void InitializeComponent() {
			this.upBT = new System.Windows.Forms.Button();
			this.expandBT = new System.Windows.Forms.Button();
			this.cancelBT = new System.Windows.Forms.Button();
			this.okBT = new System.Windows.Forms.Button();
			this.dirLB = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.dirTB = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// upBT
			// 
			this.upBT.Location = new System.Drawing.Point(182, 69);
			this.upBT.Name = "upBT";
			this.upBT.Size = new System.Drawing.Size(52, 20);
			this.upBT.TabIndex = 7;
			this.upBT.Text = "Up";
			this.upBT.Click += new System.EventHandler(this.upBT_Click);
			// 
			// expandBT
			// 
			this.expandBT.Location = new System.Drawing.Point(182, 101);
			this.expandBT.Name = "expandBT";
			this.expandBT.Size = new System.Drawing.Size(52, 20);
			this.expandBT.TabIndex = 8;
			this.expandBT.Text = "Expand";
			this.expandBT.Click += new System.EventHandler(this.expandBT_Click);
			// 
			// cancelBT
			// 
			this.cancelBT.Location = new System.Drawing.Point(98, 261);
			this.cancelBT.Name = "cancelBT";
			this.cancelBT.Size = new System.Drawing.Size(56, 20);
			this.cancelBT.TabIndex = 9;
			this.cancelBT.Text = "Cancel";
			this.cancelBT.Click += new System.EventHandler(this.cancelBT_Click);
			// 
			// okBT
			// 
			this.okBT.Location = new System.Drawing.Point(14, 261);
			this.okBT.Name = "okBT";
			this.okBT.Size = new System.Drawing.Size(56, 20);
			this.okBT.TabIndex = 10;
			this.okBT.Text = "OK";
			this.okBT.Click += new System.EventHandler(this.okBT_Click);
			// 
			// dirLB
			// 
			this.dirLB.Location = new System.Drawing.Point(6, 65);
			this.dirLB.Name = "dirLB";
			this.dirLB.Size = new System.Drawing.Size(172, 170);
			this.dirLB.TabIndex = 11;
			this.dirLB.SelectedIndexChanged += new System.EventHandler(this.dirLB_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(6, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(172, 16);
			this.label1.Text = "Selected Directory:";
			// 
			// dirTB
			// 
			this.dirTB.Location = new System.Drawing.Point(6, 29);
			this.dirTB.Name = "dirTB";
			this.dirTB.Size = new System.Drawing.Size(228, 21);
			this.dirTB.TabIndex = 13;
			this.dirTB.Text = "/";
			// 
			// DirSelector
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.Controls.Add(this.upBT);
			this.Controls.Add(this.expandBT);
			this.Controls.Add(this.cancelBT);
			this.Controls.Add(this.okBT);
			this.Controls.Add(this.dirLB);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.dirTB);
			this.Name = "DirSelector";
			this.Text = "DirSelector";
			this.Load += new System.EventHandler(this.DirectorySelector_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
