namespace Galmevik
{
    partial class SCCMDeviceDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // components
            // 
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 750);
            this.browser = new Galmevik.BrowserWrapper();
            System.Windows.Forms.Control c = this.browser.getBrowser();
            c.Size = this.Size;
            c.Anchor =
                (System.Windows.Forms.AnchorStyles.Top |
                 System.Windows.Forms.AnchorStyles.Bottom |
                 System.Windows.Forms.AnchorStyles.Left) |
                (System.Windows.Forms.AnchorStyles.Right);
            this.Controls.Add(c);
            this.Name = "ConfigMgrDialogControl";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
