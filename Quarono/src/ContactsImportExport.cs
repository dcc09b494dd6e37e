using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Quarono
{
    /// <summary>
    /// Moves contacts between a webmail address book export, rows of the 67 columns of
    /// ContactItem.M2KContactProperties with a header first, and a contacts folder.
    /// </summary>
    public class ContactsImportExport
    {
        /// <summary>
        /// Imports the export of one address book into the contacts folder named after it under the
        /// root folder, made when missing and emptied first when nTruncate is 1. Each row that
        /// could not be imported is listed as [name, reason]. Returns false only when the folder
        /// could not be had or the run was cancelled.
        /// </summary>
        public static bool ImportData2(BackgroundWorker stBW, string szFolderName, int nTruncate, byte[] pbtCSV, int nDataLen,
            int nSyncMode, int nImportFlag, out int nSuccess, out int nFail, out List<string[]> listFail)
        {
            Folder stFolder = null;
            List<byte[][]> listRows = null;
            List<string> listProps = ContactItem.M2KContactProperties;
            int nNickName = listProps.IndexOf(Constants.g_szNickName);
            int nRow = 0;

            nSuccess = nFail = 0;
            listFail = new List<string[]>();
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("ImportData2: folder='{0}', truncate='{1}', size='{2}', mode='{3}', flag='{4}'", szFolderName, nTruncate, nDataLen, nSyncMode, nImportFlag));

            try
            {
                if (ThisAddIn.g_stRootFolder == null && !ThisAddIn.GetRootFolder()) { return false; }
                foreach (Folder f in ThisAddIn.g_stRootFolder.Folders)
                {
                    if (f.Name == szFolderName) { stFolder = f; }
                }
                if (stFolder == null)
                {
                    stFolder = ThisAddIn.g_stRootFolder.Folders.Add(szFolderName);
                }
                else if (nTruncate == 1)
                {
                    foreach (Outlook.ContactItem c in stFolder.Items.OfType<Outlook.ContactItem>().ToList()) { c.Delete(); }
                }
            }
            catch (System.Exception e)
            {
                ThisAddIn.g_log.Printf(true, string.Format("ImportData2: folder '{0}' failed, ERRMSG='{1}'", szFolderName, e.Message));
                return false;
            }

            // The parser reads one byte past the data, which must be a zero.
            byte[] pbtData = new byte[nDataLen + 1];
            Array.Copy(pbtCSV, pbtData, nDataLen);
            CSV.CSV_Parse(pbtData, nDataLen, out listRows);

            // The first row is the header.
            foreach (byte[][] btRow in listRows.Skip(1))
            {
                string[] szRow = null;
                string szName = string.Empty;
                // CSV_Parse leaves the slots after a row's last field null.
                int nFields = Array.IndexOf(btRow, null);
                if (nFields < 0) { nFields = btRow.Length; }

                stBW?.ReportProgress((int)Constants.PROGRESS_MODE.M2O_SET_BAR_IMPORT, new List<object> { string.Format("{0}/{1}", ++nRow, listRows.Count - 1) });
                if (stBW != null && stBW.CancellationPending) { return false; }

                try
                {
                    if (Charset.BytesArrayToStrings(btRow, out szRow) && nFields > nNickName) { szName = szRow[nNickName]; }
                    if (nFields != Constants.CONTACT_CSV_FIELD_NUM)
                    {
                        listFail.Add(new string[] { szName, string.Format("{0} fields, {1} expected", nFields, Constants.CONTACT_CSV_FIELD_NUM) });
                        continue;
                    }
                    Func<string, string> c = n => szRow[listProps.IndexOf(n)];
                    ContactItem stContact = new ContactItem(
                        c(Constants.g_szHomeAddressCountry), c(Constants.g_szHomeAddressCity), c(Constants.g_szHomeAddressStreet), c(Constants.g_szHomeAddressPostalCode),
                        c(Constants.g_szBusinessAddressCountry), c(Constants.g_szBusinessAddressCity), c(Constants.g_szBusinessAddressStreet), c(Constants.g_szBusinessAddressPostalCode),
                        c(Constants.g_szEmail1Address), c(Constants.g_szEmail2Address), c(Constants.g_szEmail3Address),
                        c(Constants.g_szHomeTelephoneNumber), c(Constants.g_szHome2TelephoneNumber), c(Constants.g_szBusinessTelephoneNumber), c(Constants.g_szBusiness2TelephoneNumber),
                        c(Constants.g_szMobileTelephoneNumber), c(Constants.g_szHomeFaxNumber), c(Constants.g_szBusinessFaxNumber),
                        c(Constants.g_szFirstName), c(Constants.g_szLastName), c(Constants.g_szNickName), c(Constants.g_szJobTitle), c(Constants.g_szGender),
                        c(Constants.g_szPersonalHomePage), c(Constants.g_szBusinessHomePage), c(Constants.g_szCompanyName), c(Constants.g_szDepartment), c(Constants.g_szBody));

                    Outlook.ContactItem stItem = (Outlook.ContactItem)stFolder.Items.Add(OlItemType.olContactItem);
                    object[] pErrors = (object[])stItem.PropertyAccessor.SetProperties(ContactItem.PropertyReferences, stContact.PropertyValues);
                    if (pErrors.Any(x => x != null)) { ThisAddIn.g_log.Printf(true, string.Format("ImportData2: '{0}' has fields not set.", szName)); }
                    stItem.Save();
                    nSuccess++;
                }
                catch (System.Exception e)
                {
                    listFail.Add(new string[] { szName, e.Message });
                }
            }

            nFail = listFail.Count;
            foreach (string[] f in listFail)
            {
                ThisAddIn.g_log.Printf(true, string.Format("ImportData2: not imported '{0}': {1}", f[0], f[1]));
            }
            return true;
        }

        /// <summary>
        /// Gives the contacts of stSearchFolder as rows of the 67 columns, header first. Columns
        /// without a field in the contact stay empty; "path" is the folder's path under
        /// stRootFolder and "lang" is UTF-8, as the rows are sent. Every value is quoted, so the
        /// rows joined by CSV.CSV_Compose read back through CSV.CSV_Parse.
        /// </summary>
        public static bool ExportData(BackgroundWorker stBW, int[] pnProgress, Folder stRootFolder, Folder stSearchFolder, string szFileName, out List<string[]> listRows)
        {
            List<string> listProps = ContactItem.M2KContactProperties;
            // The field names of PropertyReferences, in its order: FieldHeadings without the birthday.
            string[] pszFields = ContactItem.FieldHeadings.Where(h => h != Constants.g_szBirthday).ToArray();
            Func<string, string> q = s => "\"" + s.Replace("\"", "\"\"") + "\"";

            listRows = new List<string[]> { listProps.Select(q).ToArray() };
            ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("ExportData: folder='{0}', file='{1}'", stSearchFolder.FolderPath, szFileName));
            try
            {
                string szPath = "/" + stSearchFolder.FolderPath.Substring(stRootFolder.FolderPath.Length).TrimStart('\\').Replace('\\', '/');
                List<Outlook.ContactItem> listItems = stSearchFolder.Items.OfType<Outlook.ContactItem>().ToList();
                for (int i = 0; i < listItems.Count; i++)
                {
                    object[] pValues = (object[])listItems[i].PropertyAccessor.GetProperties(ContactItem.PropertyReferences);
                    string[] szRow = Enumerable.Repeat(string.Empty, listProps.Count).ToArray();
                    szRow[listProps.IndexOf("path")] = szPath;
                    szRow[listProps.IndexOf("lang")] = Constants.MLG_CSET_UTF8;
                    for (int j = 0; j < pszFields.Length; j++)
                    {
                        // A value that is not there comes back as null, or as an error code.
                        szRow[listProps.IndexOf(pszFields[j])] = (pValues[j] as string) ?? string.Empty;
                    }
                    // Gender goes back to the webmail's "0" female and "1" male.
                    object oGender = pValues[Array.IndexOf(pszFields, Constants.g_szGender)];
                    int nGender = oGender is string ? 0 : Convert.ToInt32(oGender);
                    szRow[listProps.IndexOf(Constants.g_szGender)] = nGender == (int)OlGender.olFemale ? "0" : nGender == (int)OlGender.olMale ? "1" : string.Empty;
                    listRows.Add(szRow.Select(q).ToArray());

                    stBW?.ReportProgress((int)Constants.PROGRESS_MODE.SET_PROGRESS2, new List<object> { pnProgress[0], pnProgress[1], (float)(i + 1) / listItems.Count });
                    if (stBW != null && stBW.CancellationPending) { return false; }
                }
            }
            catch (System.Exception e)
            {
                ThisAddIn.g_log.Printf(true, string.Format("ExportData: ERRMSG='{0}'", e.Message));
                return false;
            }
            return true;
        }
    }
}
