namespace MultiDocs {
    partial class Form1 {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.tcEditors = new System.Windows.Forms.TabControl();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmFindDeclaration = new System.Windows.Forms.ToolStripMenuItem();
            this.cmFindReference = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tcEditors
            // 
            this.tcEditors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcEditors.Location = new System.Drawing.Point(0, 0);
            this.tcEditors.Name = "tcEditors";
            this.tcEditors.SelectedIndex = 0;
            this.tcEditors.Size = new System.Drawing.Size(890, 525);
            this.tcEditors.TabIndex = 38;
            this.tcEditors.SelectedIndexChanged += new System.EventHandler(this.tcEditors_SelectedIndexChanged);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmFindDeclaration,
            this.cmFindReference});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(161, 70);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // cmFindDeclaration
            // 
            this.cmFindDeclaration.Name = "cmFindDeclaration";
            this.cmFindDeclaration.Size = new System.Drawing.Size(160, 22);
            this.cmFindDeclaration.Text = "Find Declaration";
            this.cmFindDeclaration.Click += new System.EventHandler(this.cmFindDeclaration_Click);
            // 
            // cmFindReference
            // 
            this.cmFindReference.Name = "cmFindReference";
            this.cmFindReference.Size = new System.Drawing.Size(160, 22);
            this.cmFindReference.Text = "Find Reference";
            this.cmFindReference.Click += new System.EventHandler(this.cmFindReference_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(890, 525);
            this.Controls.Add(this.tcEditors);
            this.Name = "Form1";
            this.Text = "Form1";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabControl tcEditors;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem cmFindDeclaration;
        private System.Windows.Forms.ToolStripMenuItem cmFindReference;
    }
}
