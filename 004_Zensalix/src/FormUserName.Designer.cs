namespace Zensalix
{
    partial class FormUserName
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUserName));
            this.label_main = new System.Windows.Forms.Label();
            this.txbox_main = new System.Windows.Forms.TextBox();
            this.button_main = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_main
            // 
            this.label_main.AutoSize = true;
            this.label_main.Font = new System.Drawing.Font("MS UI Gothic", 9F);
            this.label_main.Location = new System.Drawing.Point(28, 20);
            this.label_main.Name = "label_main";
            this.label_main.Size = new System.Drawing.Size(421, 48);
            this.label_main.TabIndex = 0;
            this.label_main.Text = "プレイヤー名を入力してください。\r\nセーブデータにプレイヤー名が反映されます。";
            // 
            // txbox_main
            // 
            this.txbox_main.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.txbox_main.Location = new System.Drawing.Point(32, 93);
            this.txbox_main.Name = "txbox_main";
            this.txbox_main.Size = new System.Drawing.Size(488, 39);
            this.txbox_main.TabIndex = 1;
            this.txbox_main.Text = "ほむら";
            this.txbox_main.TextChanged += new System.EventHandler(this.txbox_main_TextChanged);
            this.txbox_main.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txbox_main_KeyDown);
            // 
            // button_main
            // 
            this.button_main.Location = new System.Drawing.Point(32, 153);
            this.button_main.Name = "button_main";
            this.button_main.Size = new System.Drawing.Size(488, 56);
            this.button_main.TabIndex = 2;
            this.button_main.Text = "OK";
            this.button_main.UseVisualStyleBackColor = true;
            this.button_main.Click += new System.EventHandler(this.button_main_Click);
            this.button_main.KeyDown += new System.Windows.Forms.KeyEventHandler(this.button_main_KeyDown);
            // 
            // FormUserName
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(13F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 250);
            this.ControlBox = false;
            this.Controls.Add(this.button_main);
            this.Controls.Add(this.txbox_main);
            this.Controls.Add(this.label_main);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormUserName";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "プレイヤー名入力";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label_main;
        private System.Windows.Forms.TextBox txbox_main;
        private System.Windows.Forms.Button button_main;
    }
}
