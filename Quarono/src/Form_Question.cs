using System;
using System.Windows.Forms;

namespace Quarono
{
    public partial class Form_Question : Form
    {
        /// <summary>
        /// 0 means "delete the log" and 2 "stop the sync"; Button_Yes acts on nothing else.
        /// </summary>
        private int nCaller;
        private Form_OWSync g_form_owsync;

        /// <summary>
        /// InitializeComponent is never called here, so no controls exist; the form only logs and
        /// closes.
        /// </summary>
        public Form_Question()
        {
            ThisAddIn.g_log.Printf(true, "Form_Question: no arguments 'caller'.");
            Close();
        }

        public Form_Question(int caller)
        {
            InitializeComponent();
            nCaller = caller;

            if (nCaller == 0)   // for delete log
            {
                Label_Question.Text = ThisAddIn.g_rm.GetString("MSG_Q_DEL_LOG");
            }
            else
            {
                ThisAddIn.g_log.Printf(true, string.Format("Form_Question: invalid caller '{0}'.", caller));
                Close();
            }
        }

        /// <summary>
        /// Message-only variant: Yes and No are hidden, so Done is the only button left to close
        /// it.
        /// </summary>
        public Form_Question(string szTitle, string szMsg)
        {
            InitializeComponent();
            Button_Yes.Visible = false;
            Button_No.Visible = false;

            Text = szTitle;
            Label_Question.Text = szMsg;
        }

        /// <summary>
        /// Question variant: Done is hidden, so the dialog ends through Yes or No.
        /// </summary>
        public Form_Question(int caller, UI.USetting form_setting)       // for setting form
        {
            InitializeComponent();

            Button_Done.Visible = false;

            nCaller = caller;

            if (nCaller == 0)   // for delete log
            {
                Label_Question.Text = ThisAddIn.g_rm.GetString("MSG_Q_DEL_LOG");
            }
            else
            {
                ThisAddIn.g_log.Printf(true, string.Format("Form_Question: invalid caller '{0}'.", caller));
                Close();
            }
        }

        /// <summary>
        /// Question variant for the sync form: Yes tells it to stop.
        /// </summary>
        public Form_Question(int caller, Form_OWSync form_owsync)
        {
            InitializeComponent();

            Button_Done.Visible = false;

            nCaller = caller;
            g_form_owsync = form_owsync;

            if (nCaller == 2)   // for stop sync
            {
                Label_Question.Text = ThisAddIn.g_rm.GetString("MSG_Q_STOP_SYNC");
            }
            else
            {
                ThisAddIn.g_log.Printf(true, string.Format("Form_Question: invalid caller '{0}'.", caller));
                Close();
            }
        }

        private void Button_Yes_Click(object sender, EventArgs e)
        {
            // The log is deleted only for caller 0 and the sync stopped only for caller 2; any
            // other caller just closes.
            if (0 == nCaller)
            {
                ThisAddIn.g_log.Log_Delete();
            }
            else if (2 == nCaller)
            {
                g_form_owsync.SetStopOWSync(true);
            }
            Close();
        }

        private void Button_No_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void Button_Done_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
