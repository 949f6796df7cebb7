namespace TorvaLin
{
  partial class Form1
  {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// 使用中のリソースをすべてクリーンアップします。
    /// </summary>
    /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Button_Rx = new System.Windows.Forms.Button();
            this.TextBox_RxPort = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.TextBox_TxHostName = new System.Windows.Forms.TextBox();
            this.TextBox_TxMessage = new System.Windows.Forms.TextBox();
            this.Button_Tx = new System.Windows.Forms.Button();
            this.TextBox_TxPort = new System.Windows.Forms.TextBox();
            this.RichTextBox_Log = new System.Windows.Forms.RichTextBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.Button_Rx);
            this.groupBox1.Controls.Add(this.TextBox_RxPort);
            this.groupBox1.Location = new System.Drawing.Point(23, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(235, 58);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "受信";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 12);
            this.label1.TabIndex = 2;
            this.label1.Text = "ポート番号：";
            // 
            // Button_Rx
            // 
            this.Button_Rx.Location = new System.Drawing.Point(172, 28);
            this.Button_Rx.Name = "Button_Rx";
            this.Button_Rx.Size = new System.Drawing.Size(55, 19);
            this.Button_Rx.TabIndex = 1;
            this.Button_Rx.Text = "受信";
            this.Button_Rx.UseVisualStyleBackColor = true;
            this.Button_Rx.Click += new System.EventHandler(this.Button_Rx_Click);
            // 
            // TextBox_RxPort
            // 
            this.TextBox_RxPort.Location = new System.Drawing.Point(69, 28);
            this.TextBox_RxPort.Name = "TextBox_RxPort";
            this.TextBox_RxPort.Size = new System.Drawing.Size(87, 19);
            this.TextBox_RxPort.TabIndex = 0;
            this.TextBox_RxPort.Text = "10011";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.TextBox_TxHostName);
            this.groupBox2.Controls.Add(this.TextBox_TxMessage);
            this.groupBox2.Controls.Add(this.Button_Tx);
            this.groupBox2.Controls.Add(this.TextBox_TxPort);
            this.groupBox2.Location = new System.Drawing.Point(23, 86);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(234, 115);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "送信";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 75);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(90, 12);
            this.label4.TabIndex = 6;
            this.label4.Text = "送信する文字列：";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 52);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(63, 12);
            this.label3.TabIndex = 5;
            this.label3.Text = "ポート番号：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 23);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "ホスト名：";
            // 
            // TextBox_TxHostName
            // 
            this.TextBox_TxHostName.Location = new System.Drawing.Point(69, 18);
            this.TextBox_TxHostName.Name = "TextBox_TxHostName";
            this.TextBox_TxHostName.Size = new System.Drawing.Size(87, 19);
            this.TextBox_TxHostName.TabIndex = 0;
            this.TextBox_TxHostName.Text = "localhost";
            // 
            // TextBox_TxMessage
            // 
            this.TextBox_TxMessage.Location = new System.Drawing.Point(6, 89);
            this.TextBox_TxMessage.Name = "TextBox_TxMessage";
            this.TextBox_TxMessage.Size = new System.Drawing.Size(221, 19);
            this.TextBox_TxMessage.TabIndex = 3;
            // 
            // Button_Tx
            // 
            this.Button_Tx.Location = new System.Drawing.Point(172, 47);
            this.Button_Tx.Name = "Button_Tx";
            this.Button_Tx.Size = new System.Drawing.Size(55, 19);
            this.Button_Tx.TabIndex = 2;
            this.Button_Tx.Text = "送信";
            this.Button_Tx.UseVisualStyleBackColor = true;
            this.Button_Tx.Click += new System.EventHandler(this.Button_Tx_Click);
            // 
            // TextBox_TxPort
            // 
            this.TextBox_TxPort.Location = new System.Drawing.Point(69, 47);
            this.TextBox_TxPort.Name = "TextBox_TxPort";
            this.TextBox_TxPort.Size = new System.Drawing.Size(87, 19);
            this.TextBox_TxPort.TabIndex = 1;
            this.TextBox_TxPort.Text = "10020";
            // 
            // RichTextBox_Log
            // 
            this.RichTextBox_Log.Location = new System.Drawing.Point(23, 208);
            this.RichTextBox_Log.Name = "RichTextBox_Log";
            this.RichTextBox_Log.Size = new System.Drawing.Size(227, 93);
            this.RichTextBox_Log.TabIndex = 2;
            this.RichTextBox_Log.Text = "";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 313);
            this.Controls.Add(this.RichTextBox_Log);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "Form1";
            this.Text = "Form1";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button Button_Rx;
        private System.Windows.Forms.TextBox TextBox_RxPort;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox TextBox_TxMessage;
        private System.Windows.Forms.Button Button_Tx;
        private System.Windows.Forms.TextBox TextBox_TxPort;
        private System.Windows.Forms.TextBox TextBox_TxHostName;
        private System.Windows.Forms.RichTextBox RichTextBox_Log;

  }
}
