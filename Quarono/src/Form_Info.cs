/*
 * Builds a dialog that sizes itself to its content: a wrapped message above Cancel and OK.
 * Form_InfoM2O and Form_InfoO2M only supply the caption and text from ThisAddIn.g_rm.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Quarono
{
    /// <summary>
    /// The confirmation shown before the sync window. OK sets ThisAddIn.g_bDoSync, which the caller
    /// cleared before showing it, so closing it any other way cancels the sync.
    /// </summary>
    public class Form_Info : Form
    {
        public Form_Info(string szTitle, string szMsg)
        {
            Button stOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button stCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // RightToLeft flow puts the first control added, Cancel, at the far right, with OK to
            // its left.
            FlowLayoutPanel stButtons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Anchor = AnchorStyles.Right };
            FlowLayoutPanel stMain = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Padding = new Padding(8) };

            // The flag is set only from OK's Click; the button's DialogResult then closes the
            // dialog.
            stOK.Click += (s, e) => ThisAddIn.g_bDoSync = true;
            stButtons.Controls.AddRange(new Control[] { stCancel, stOK });
            // MaximumSize 400 wide and 0 high wraps the message at 400 pixels with no height
            // limit; the bottom margin of 12 separates it from the buttons.
            stMain.Controls.Add(new Label { Text = szMsg, AutoSize = true, MaximumSize = new Size(400, 0), Margin = new Padding(3, 3, 3, 12) });
            stMain.Controls.Add(stButtons);

            Text = szTitle;
            Controls.Add(stMain);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            // Enter clicks OK, which also raises Click and sets the flag; Esc acts as Cancel and
            // leaves it unchanged.
            AcceptButton = stOK;
            CancelButton = stCancel;
        }
    }

    public class Form_InfoM2O : Form_Info
    {
        /// <summary>
        /// The message is MSG_DESCPT_M2O, a line break, then MSG_ChoosedADBNum with the list's
        /// count put in its {0}; a null list throws before the base constructor runs.
        /// </summary>
        public Form_InfoM2O(List<ADB> stListADB)
            : base(ThisAddIn.g_rm.GetString("B_M2O_CAPT"), ThisAddIn.g_rm.GetString("MSG_DESCPT_M2O") + "\n" +
                  string.Format(ThisAddIn.g_rm.GetString("MSG_ChoosedADBNum"), stListADB.Count)) { }
    }

    public class Form_InfoO2M : Form_Info
    {
        public Form_InfoO2M() : base(ThisAddIn.g_rm.GetString("B_O2M_CAPT"), ThisAddIn.g_rm.GetString("MSG_DESCPT_O2M")) { }
    }
}
