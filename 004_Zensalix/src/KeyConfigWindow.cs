/*
 * Builds a modeless settings form with one label and drop-down row per Config.KEYMEANS entry, each
 * preselected from Config.KEYNAMES. OK copies every choice back into Config.KEYNAMES, saves them
 * with Common.SetFileKeyConfig and rebuilds the key codes with Common.SetKeyConfig.
 * Common.RunCommon therefore reads the new keys from its next frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zensalix
{
    /// <summary>
    /// キーコンフィグ画面(モードレス)
    /// The caller waits until IsClick is set: by OK, or by closing the window.
    /// </summary>
    public class KeyConfigWindow : Form
    {
        public bool IsClick = false;
        private List<ComboBox> comboboxs = new List<ComboBox>();

        public KeyConfigWindow()
        {
            this.Text = "キーコンフィグ";
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            // Rows are 30 pixels apart, and 60 more hold the OK button and margins; ten entries
            // give a height of 360.
            this.ClientSize = new Size(320, Config.KEYMEANS.Length * 30 + 60);

            // 選択できるキー名(Common.SetKeyConfigが読める名前)
            List<string> names = new List<string> { "↑", "→", "↓", "←", "shift", "ESC", "SPACE" };
            // Letters and digits need no entry in Common's keysymbols table, since they already
            // match the DX.KEY_INPUT_ names.
            for (char c = 'A'; c <= 'Z'; c++) { names.Add(c.ToString()); }
            for (char c = '0'; c <= '9'; c++) { names.Add(c.ToString()); }

            for (int i = 0; i < Config.KEYMEANS.Length; i++)
            {
                Label label = new Label();
                label.Text = Config.KEYMEANS[i];
                label.Location = new Point(20, 15 + i * 30);
                label.AutoSize = true;
                ComboBox combobox = new ComboBox();
                combobox.DropDownStyle = ComboBoxStyle.DropDownList;
                combobox.Location = new Point(170, 12 + i * 30);
                combobox.Width = 130;
                // 最後の項目は振動の有無でキーではない
                if (i == (int)Config.key.shock)
                {
                    combobox.Items.Add(new KVObject("あり", "true"));
                    combobox.Items.Add(new KVObject("なし", "false"));
                }
                else
                {
                    foreach (string name in names) { combobox.Items.Add(new KVObject(name, name)); }
                }
                foreach (KVObject item in combobox.Items)
                {
                    if (item.Value == Config.KEYNAMES[i]) { combobox.SelectedItem = item; }
                }
                // A saved value that matches no item leaves nothing selected, so the last item is
                // taken. That is "9" for a key row and なし (no vibration) for the shock row.
                if (combobox.SelectedIndex < 0) { combobox.SelectedIndex = combobox.Items.Count - 1; }
                comboboxs.Add(combobox);
                this.Controls.Add(label);
                this.Controls.Add(combobox);
            }

            Button button = new Button();
            button.Text = "OK";
            button.Location = new Point(20, Config.KEYMEANS.Length * 30 + 15);
            button.Size = new Size(280, 30);
            button.Click += new EventHandler(this.button_main_Click);
            this.Controls.Add(button);
            // Closing without OK leaves Config.KEYNAMES and the saved file as they were.
            this.FormClosed += (sender, e) => { this.IsClick = true; };

            this.Show();
        }

        private void button_main_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < comboboxs.Count; i++)
            {
                // Row i was added for KEYMEANS[i], so choice i lands in the same Config.key slot
                // that SetFileKeyConfig names it by.
                Config.KEYNAMES[i] = ((KVObject)comboboxs[i].SelectedItem).Value;
            }
            Common.SetFileKeyConfig(Config.KEYNAMES);
            Common.SetKeyConfig();
            // OK does not close the form; it stays open after the choices are applied.
            this.IsClick = true;
        }
    }
}
