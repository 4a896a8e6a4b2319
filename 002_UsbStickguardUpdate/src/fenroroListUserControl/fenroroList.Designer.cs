namespace UsbStickguard_Update.fenroroListUserControl
{
    partial class fenroroList
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(global::UsbStickguard_Update.fenroroListUserControl.fenroroList));
            this.pictlstScrollBar = new System.Windows.Forms.VScrollBar();
            this.pictlst = new System.Windows.Forms.PictureBox();
            this.pictlistitem = new global::UsbStickguard_Update.UserControlXY.utklistitem();
            ((System.ComponentModel.ISupportInitialize)(this.pictlst)).BeginInit();
            this.SuspendLayout();
            // 
            // pictlstScrollBar
            // 
            this.pictlstScrollBar.AccessibleRole = System.Windows.Forms.AccessibleRole.ScrollBar;
            this.pictlstScrollBar.LargeChange = 50;
            this.pictlstScrollBar.Location = new System.Drawing.Point(481, 0);
            this.pictlstScrollBar.Name = "pictlstScrollBar";
            this.pictlstScrollBar.Size = new System.Drawing.Size(18, 164);
            this.pictlstScrollBar.SmallChange = 50;
            this.pictlstScrollBar.TabIndex = 2;
            this.pictlstScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.pictlstScrollBar_Scroll_1);
            // 
            // pictlst
            // 
            this.pictlst.AccessibleRole = System.Windows.Forms.AccessibleRole.ScrollBar;
            this.pictlst.Location = new System.Drawing.Point(0, 0);
            this.pictlst.Name = "pictlst";
            this.pictlst.Size = new System.Drawing.Size(445, 164);
            this.pictlst.TabIndex = 0;
            this.pictlst.TabStop = false;
            this.pictlst.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictlst_MouseMove);
            // 
            // pictlistitem
            // 
            this.pictlistitem.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.pictlistitem.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictlistitem.BackgroundImage")));
            this.pictlistitem.Location = new System.Drawing.Point(18, 20);
            this.pictlistitem.Name = "pictlistitem";
            this.pictlistitem.ObjectId = 0;
            this.pictlistitem.Size = new System.Drawing.Size(400, 74);
            this.pictlistitem.TabIndex = 3;
            this.pictlistitem.Load += new System.EventHandler(this.pictlistitem_Load);
            // 
            // fenroroList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LemonChiffon;
            this.Controls.Add(this.pictlistitem);
            this.Controls.Add(this.pictlstScrollBar);
            this.Controls.Add(this.pictlst);
            this.Name = "fenroroList";
            this.Size = new System.Drawing.Size(625, 196);
            this.Load += new System.EventHandler(this.fenroroList_Load);
            this.Resize += new System.EventHandler(this.fenroroList_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pictlst)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox pictlst;
        private System.Windows.Forms.VScrollBar pictlstScrollBar;
        private UserControlXY.utklistitem pictlistitem;



    }
}
