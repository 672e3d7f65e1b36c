/*
 * Asks the player for a name, prefilled from Config: a fixed name when IsMami is true, otherwise
 * HEROINENAME. Clicking OK, or pressing Return in either control, stores the text in
 * DataSet.playername, shows a start notice and closes the form. OK is disabled while the box is
 * empty, and Tab moves focus between the box and the button.
 */
using System;
using System.Windows.Forms;



namespace Zensalix
{
    public partial class FormUserName : Form
    {
        public FormUserName()
        {
            InitializeComponent();

            this.TopMost = true;

            if (Config.IsMami == true) { this.txbox_main.Text = "マミ"; }
            else { this.txbox_main.Text = Config.HEROINENAME; }
        }

        private void Decide()
        {
            DataSet.playername = this.txbox_main.Text;

            String message = String.Format("{0}さん、プレイをお楽しみください。\nなお、本ゲームはステージ（場面）開始時にオートセーブされます。", DataSet.playername);
            DialogResult result = MessageBox.Show(message, String.Format("プレイ開始"), MessageBoxButtons.OK);
            // The form closes and is disposed only after the notice returns OK.
            if (result == DialogResult.OK)
            {
                this.Close();
                base.Dispose();
            }
        }

        private void button_main_Click(object sender, EventArgs e) { this.Decide(); }

        private void txbox_main_TextChanged(object sender, EventArgs e)
        {
            // An empty name disables OK, which also blocks Return in the text box from confirming.
            if (this.txbox_main.Text.Length > 0) { this.button_main.Enabled = true; }
            else { this.button_main.Enabled = false; }
        }
        private void txbox_main_KeyDown(object sender, KeyEventArgs e)
        {//キーボードイベント
            switch (e.KeyCode)
            {
                case Keys.Tab: this.button_main.Focus(); break;
                // Focus moves to the button first, and Decide runs only while the button is
                // enabled.
                case Keys.Return: this.button_main.Focus(); if (this.button_main.Enabled) { this.Decide(); } break;
            }
        }

        private void button_main_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {//キーボードイベント
            switch (e.KeyCode)
            {
                case Keys.Tab: this.txbox_main.Focus(); break;
                case Keys.Return: Decide(); break;
            }
        }
    }
}
