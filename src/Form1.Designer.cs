namespace SolreTro
{
    partial class Form1
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_CA_Export = new System.Windows.Forms.Button();
            this.tb_ID = new System.Windows.Forms.TextBox();
            this.lb_ID = new System.Windows.Forms.Label();
            this.linkLB_Download = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // btn_CA_Export
            // 
            this.btn_CA_Export.Font = new System.Drawing.Font("新細明體", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.btn_CA_Export.Location = new System.Drawing.Point(12, 69);
            this.btn_CA_Export.Name = "btn_CA_Export";
            this.btn_CA_Export.Size = new System.Drawing.Size(299, 34);
            this.btn_CA_Export.TabIndex = 0;
            this.btn_CA_Export.Text = "匯出憑證";
            this.btn_CA_Export.UseVisualStyleBackColor = true;
            this.btn_CA_Export.Click += new System.EventHandler(this.btn_CA_Export_Click);
            // 
            // tb_ID
            // 
            this.tb_ID.Location = new System.Drawing.Point(92, 28);
            this.tb_ID.Name = "tb_ID";
            this.tb_ID.Size = new System.Drawing.Size(219, 22);
            this.tb_ID.TabIndex = 1;
            // 
            // lb_ID
            // 
            this.lb_ID.Font = new System.Drawing.Font("新細明體", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.lb_ID.Location = new System.Drawing.Point(12, 28);
            this.lb_ID.Name = "lb_ID";
            this.lb_ID.Size = new System.Drawing.Size(74, 23);
            this.lb_ID.TabIndex = 2;
            this.lb_ID.Text = "身分證號";
            // 
            // linkLB_Download
            // 
            this.linkLB_Download.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkLB_Download.AutoSize = true;
            this.linkLB_Download.Font = new System.Drawing.Font("新細明體", 11F);
            this.linkLB_Download.Location = new System.Drawing.Point(13, 117);
            this.linkLB_Download.Name = "linkLB_Download";
            this.linkLB_Download.Size = new System.Drawing.Size(172, 15);
            this.linkLB_Download.TabIndex = 3;
            this.linkLB_Download.TabStop = true;
            this.linkLB_Download.Text = "請點此下載元大安控元件";
            this.linkLB_Download.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLB_Download_LinkClicked);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(330, 138);
            this.Controls.Add(this.linkLB_Download);
            this.Controls.Add(this.lb_ID);
            this.Controls.Add(this.tb_ID);
            this.Controls.Add(this.btn_CA_Export);
            this.Name = "Form1";
            this.Text = "憑證匯出工具";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btn_CA_Export;
        private System.Windows.Forms.TextBox tb_ID;
        private System.Windows.Forms.Label lb_ID;
        private System.Windows.Forms.LinkLabel linkLB_Download;
    }
}
