using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using Microsoft.Win32;

namespace USB_Stick_Guard
{
    partial class frmthrts
    {
        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.ListView lstvw1;
        private System.Windows.Forms.ImageList imageList1;
        private Panel panel1;
        private PictureBox btnquar;
        private PictureBox btnremv;
        private Label label1;
        private Label lbl2;
        private frmmsg _frmmsg = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lstvw1 = new System.Windows.Forms.ListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnquar = new System.Windows.Forms.PictureBox();
            this.btnremv = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lbl2 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnquar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnremv)).BeginInit();
            this.SuspendLayout();
            // 
            // lstvw1
            // 
            this.lstvw1.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.lstvw1.BackgroundImageTiled = true;
            this.lstvw1.CheckBoxes = true;
            this.lstvw1.Font = new System.Drawing.Font("Times New Roman", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lstvw1.FullRowSelect = true;
            this.lstvw1.Location = new System.Drawing.Point(12, 105);
            this.lstvw1.Name = "lstvw1";
            this.lstvw1.Size = new System.Drawing.Size(543, 226);
            this.lstvw1.SmallImageList = this.imageList1;
            this.lstvw1.TabIndex = 0;
            this.lstvw1.UseCompatibleStateImageBehavior = false;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.Controls.Add(this.btnquar);
            this.panel1.Controls.Add(this.btnremv);
            this.panel1.Location = new System.Drawing.Point(264, 324);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(291, 43);
            this.panel1.TabIndex = 5;
            this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
            // 
            // btnquar
            // 
            this.btnquar.BackColor = System.Drawing.Color.Transparent;
            this.btnquar.Location = new System.Drawing.Point(42, 11);
            this.btnquar.Name = "btnquar";
            this.btnquar.Size = new System.Drawing.Size(87, 21);
            this.btnquar.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btnquar.TabIndex = 6;
            this.btnquar.TabStop = false;
            this.btnquar.Click += new System.EventHandler(this.btnquar_Click);
            // 
            // btnremv
            // 
            this.btnremv.BackColor = System.Drawing.Color.Transparent;
            this.btnremv.Location = new System.Drawing.Point(151, 11);
            this.btnremv.Name = "btnremv";
            this.btnremv.Size = new System.Drawing.Size(97, 21);
            this.btnremv.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.btnremv.TabIndex = 5;
            this.btnremv.TabStop = false;
            this.btnremv.Click += new System.EventHandler(this.btnremv_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.label1.Location = new System.Drawing.Point(27, 340);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Total Threads";
            // 
            // lbl2
            // 
            this.lbl2.AutoSize = true;
            this.lbl2.BackColor = System.Drawing.Color.Transparent;
            this.lbl2.ForeColor = System.Drawing.Color.Red;
            this.lbl2.Location = new System.Drawing.Point(106, 340);
            this.lbl2.Name = "lbl2";
            this.lbl2.Size = new System.Drawing.Size(35, 13);
            this.lbl2.TabIndex = 7;
            this.lbl2.Text = "label2";
            // 
            // frmthrts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(569, 362);
            this.Controls.Add(this.lbl2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lstvw1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = global::USB_Stick_Guard.Properties.Resources.notifyIcon1_Icon;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmthrts";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Threats";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmthrts_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmthrts_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.frmthrts_Shown);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.btnquar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnremv)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

          
        #endregion
    }
}
