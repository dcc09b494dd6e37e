/*
 * Sets up the add-in's ribbon and opens a modal window for each of its four buttons: contacts,
 * calendar, settings and about. The contacts and calendar windows can request the settings window
 * through a nonzero m_next2setting, and it opens once they have closed.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Quarono.UI;

namespace Quarono
{
    public partial class Ribbon_Quarono
    {
        public Ribbon_Quarono()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        private void Ribbon_Quarono_Load(object sender, RibbonUIEventArgs e)
        {
            // The calendar button follows the calendar setting; saving the settings switches it too.
            ThisAddIn.g_buttonCalendar = Button_Calendar;
            // The button shows only when the stored calendar flag is exactly 1; any other value
            // hides it.
            Button_Calendar.Visible = Storage.GetAccountInfo().GetCalOn() == 1;
        }


        private void Button_Contacts_Click(object sender, RibbonControlEventArgs e)
        {
            UContact userCtrl = new UContact();
            userCtrl.ShowDialog();

            // This is checked after ShowDialog returns, so the settings dialog opens only after
            // the contacts dialog has closed.
            if (userCtrl.m_next2setting != 0)
            {
                var formSetting = new USetting();
                formSetting.ShowDialog();
            }
        }

        private void Button_Calendar_Click(object sender, RibbonControlEventArgs e)
        {
            UCalendar userCtrl = new UCalendar();
            userCtrl.ShowDialog();

            // A failed sign-in closes the calendar with m_next2setting set.
            if (userCtrl.m_next2setting != 0)
            {
                var formSetting = new USetting();
                formSetting.ShowDialog();
            }
        }

        private void Button_Setting_Click(object sender, RibbonControlEventArgs e)
        {
            var formSetting = new USetting();
            formSetting.ShowDialog();
        }

        private void Button_About_Click(object sender, RibbonControlEventArgs e)
        {
            var formAbout = new Form_About();
            formAbout.ShowDialog();
        }
    }
}
