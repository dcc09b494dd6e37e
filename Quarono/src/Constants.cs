/*
 * Holds the fixed strings and numbers that the sync code shares: URL schemes and CGI paths for the
 * webmail server, the sign-in form field names, a table from address-book error codes to localized
 * messages, and pairs that map each Outlook contact property name to the schema or MAPI reference
 * that stores it. Auth builds its sign-in URL from HTTP or HTTPS, then the account host, then
 * CGI_OPTION_PATH. It posts the USERID and PASSWD fields and then looks for the session cookie
 * named KEY. Every *_PATH constant is joined from CGI at compile time, so changing CGI moves all
 * of them at once.
 */
using System.Collections.Generic;

namespace Quarono
{
    /// <summary>
    /// Protocol paths, server error messages and the Outlook-to-MAPI contact field names used for
    /// sync.
    /// </summary>
    static class Constants
    {
        public const string HTTP = "http://";
        public const string HTTPS = "https://";

        public const string WORKINGDIRID = "workingdirid";
        public const string WORKINGABID = "workingabid";
        public const string ROOT_DIRID = "";
        public const string ROOT_DIRID_MDS = "/";

        /// <summary>
        /// Form field names in the sign-in body. Auth writes them as
        /// USERID=&lt;name&gt;&amp;PASSWD=&lt;password&gt;&amp;lang=tw, with both values escaped,
        /// so a name "a&amp;b" is sent as USERID=a%26b.
        /// </summary>
        public const string USERID = "USERID";
        public const string PASSWD = "PASSWD";
        /// <summary>
        /// Name of the session cookie that Auth asks for after posting the sign-in form. The value
        /// of that cookie is what GetM2KCookie hands back as szCookie.
        /// </summary>
        public const string KEY = "key";

        /// <summary>
        /// The prefix has a slash on both sides, so script names are appended with no leading
        /// slash. For example, CGI + CGI_OPTION is "/cgi-bin/option".
        /// </summary>
        public const string CGI = "/cgi-bin/";
        public const string CGI_LOGIN = "login";
        public const string CGI_OPTION = "option";
        public const string CGI_ADB2MAIN_MDS = "adb2main_mds";
        /// <summary>
        /// The sign-in step in Auth posts to CGI_OPTION_PATH, not to this login path.
        /// </summary>
        public const string CGI_LOGIN_PATH = CGI + CGI_LOGIN;
        public const string CGI_OPTION_PATH = CGI + CGI_OPTION;
        public const string CGI_ADB2MAIN_MDS_PATH = CGI + CGI_ADB2MAIN_MDS;
        public const string CGI_ADB2IMPORT = "adb2import";
        public const string CGI_ADB2IMPORT_PATH = CGI + CGI_ADB2IMPORT;
        /// <summary>
        /// The path carries the file name the server serves the export as.
        /// </summary>
        public const string CGI_ADB2EXPORT = "adb2export/M2KV40/Quarono.csv";
        /// <summary>
        /// Expands to "/cgi-bin/adb2export/M2KV40/Quarono.csv".
        /// </summary>
        public const string CGI_ADB2EXPORT_PATH = CGI + CGI_ADB2EXPORT;
        /// <summary>
        /// Query for the export request. %2F is a URL-escaped '/', so the file value names the same
        /// M2KV40/Quarono.csv as the path, and FormatCharset asks for UTF-8 output.
        /// </summary>
        public const string CGI_ADB2EXPORT_GET = "file=M2KV40%2FQuarono.csv&FormatCharset=utf-8&command=list&type=M2KV40";
        /// <summary>
        /// The _MDS variant of the export path. It keeps the same M2KV40/Quarono.csv tail under the
        /// adb2export_mds script.
        /// </summary>
        public const string CGI_ADB2EXPORT_MDS = "adb2export_mds/M2KV40/Quarono.csv";
        public const string CGI_ADB2EXPORT_MDS_PATH = CGI + CGI_ADB2EXPORT_MDS;

        /// <summary>
        /// Built once, at first use of Constants, from the resource manager. Messages follow the UI
        /// language at that moment and do not change if the language is switched later.
        /// E_ADB_MAX_EXCEED maps to an empty message.
        /// </summary>
        public static Dictionary<int, string> g_dicADB_ERRMSG = new Dictionary<int, string>()
        {
            { (int)NLibQuarono.S_ERRCODE.S_SUCCESS, "" },
            { (int)NLibQuarono.S_ERRCODE.E_BAD_REQ, ThisAddIn.g_rm.GetString("ADB_ERRMSG_1") },
            { (int)NLibQuarono.S_ERRCODE.E_AUTH_FAILED, ThisAddIn.g_rm.GetString("ADB_ERRMSG_2") },
            { (int)NLibQuarono.S_ERRCODE.E_INET_CONN_FAILED, ThisAddIn.g_rm.GetString("ADB_ERRMSG_3") },
            { (int)NLibQuarono.S_ERRCODE.E_INET_SEND_FAILED, ThisAddIn.g_rm.GetString("ADB_ERRMSG_4") },
            { (int)NLibQuarono.S_ERRCODE.E_INET_RECV_FAILED, ThisAddIn.g_rm.GetString("ADB_ERRMSG_5") },
            { (int)NLibQuarono.S_ERRCODE.E_INET_RECV_TIMEOUT, ThisAddIn.g_rm.GetString("ADB_ERRMSG_6") },
            { (int)NLibQuarono.S_ERRCODE.E_INET_HTTP_STATUS_FAILED, ThisAddIn.g_rm.GetString("ADB_ERRMSG_7") },
            { (int)NLibQuarono.S_ERRCODE.E_INET_HTTP_HEADER_FAILED, ThisAddIn.g_rm.GetString("ADB_ERRMSG_8") },
            { (int)NLibQuarono.S_ERRCODE.E_INET_HTTP_CONTENT_FAILED, ThisAddIn.g_rm.GetString("ADB_ERRMSG_9") },
            { (int)NLibQuarono.S_ERRCODE.E_INET_HTTP_PARAM_FAILED, ThisAddIn.g_rm.GetString("ADB_ERRMSG_10") },
            { (int)NLibQuarono.S_ERRCODE.E_ADB_CREATE_LOCAL_FAILED, ThisAddIn.g_rm.GetString("ADB_ERRMSG_11") },
            { (int)NLibQuarono.S_ERRCODE.E_ADB_UPDATE_CONTACT_FAILED, ThisAddIn.g_rm.GetString("ADB_ERRMSG_12") },
            { (int)NLibQuarono.S_ERRCODE.E_ADB_SERIAL_ID, ThisAddIn.g_rm.GetString("ADB_ERRMSG_13") },
            { (int)NLibQuarono.S_ERRCODE.E_ADB_NOEXIST_ID, ThisAddIn.g_rm.GetString("ADB_ERRMSG_14") },
            { (int)NLibQuarono.S_ERRCODE.E_ADB_GROUP_EXIST, ThisAddIn.g_rm.GetString("ADB_ERRMSG_15") },
            { (int)NLibQuarono.S_ERRCODE.E_JSON_SERIALIZE, ThisAddIn.g_rm.GetString("ADB_ERRMSG_m1") },
            { (int)NLibQuarono.S_ERRCODE.E_JSGM_OUT_EDIT, ThisAddIn.g_rm.GetString("ADB_ERRMSG_m2") },
            { (int)NLibQuarono.S_ERRCODE.E_JSGM_OUT_EXIST, ThisAddIn.g_rm.GetString("ADB_ERRMSG_m3") },
            { (int)NLibQuarono.S_ERRCODE.E_JSGM_OUT_FIELD, ThisAddIn.g_rm.GetString("ADB_ERRMSG_m4") },
            { (int)NLibQuarono.S_ERRCODE.E_STRPTR_INVALID, ThisAddIn.g_rm.GetString("ADB_ERRMSG_m5") },
            { (int)NLibQuarono.S_ERRCODE.E_ADB_GROUP_NOT_FOUND, ThisAddIn.g_rm.GetString("ADB_ERRMSG_16") },
            { (int)NLibQuarono.S_ERRCODE.E_CUT_NOT_FOUND, ThisAddIn.g_rm.GetString("ADB_ERRMSG_17") },
            { (int)NLibQuarono.S_ERRCODE.E_ADB_MAX_EXCEED, string.Empty }
        };

        /// <summary>
        /// Outlook contact property names. Each one pairs with the *Ref constant of the same stem
        /// further down, which gives the schema name or MAPI tag where that value is stored.
        /// </summary>
        public static readonly string g_szHomeAddressCountry = "HomeAddressCountry";
        public static readonly string g_szHomeAddressCity = "HomeAddressCity";
        public static readonly string g_szHomeAddressStreet = "HomeAddressStreet";
        public static readonly string g_szHomeAddressPostalCode = "HomeAddressPostalCode";
        public static readonly string g_szBusinessAddressCountry = "BusinessAddressCountry";
        public static readonly string g_szBusinessAddressCity = "BusinessAddressCity";
        public static readonly string g_szBusinessAddressStreet = "BusinessAddressStreet";
        public static readonly string g_szBusinessAddressPostalCode = "BusinessAddressPostalCode";
        public static readonly string g_szEmail1Address = "Email1Address";
        public static readonly string g_szEmail2Address = "Email2Address";
        public static readonly string g_szEmail3Address = "Email3Address";
        public static readonly string g_szHomeTelephoneNumber = "HomeTelephoneNumber";
        public static readonly string g_szHome2TelephoneNumber = "Home2TelephoneNumber";
        public static readonly string g_szBusinessTelephoneNumber = "BusinessTelephoneNumber";
        public static readonly string g_szBusiness2TelephoneNumber = "Business2TelephoneNumber";
        public static readonly string g_szMobileTelephoneNumber = "MobileTelephoneNumber";
        public static readonly string g_szHomeFaxNumber = "HomeFaxNumber";
        public static readonly string g_szBusinessFaxNumber = "BusinessFaxNumber";
        public static readonly string g_szFirstName = "FirstName";
        public static readonly string g_szLastName = "LastName";
        public static readonly string g_szNickName = "NickName";
        public static readonly string g_szJobTitle = "JobTitle";
        public static readonly string g_szGender = "Gender";
        public static readonly string g_szBirthday = "Birthday";
        public static readonly string g_szPersonalHomePage = "PersonalHomePage";
        public static readonly string g_szBusinessHomePage = "BusinessHomePage";
        public static readonly string g_szCompanyName = "CompanyName";
        public static readonly string g_szDepartment = "Department";
        /// <summary>
        /// Unlike the names around it, the body is named by a DAV URN rather than an Outlook
        /// property name. g_szBodyRef maps it to a MAPI tag.
        /// </summary>
        public static readonly string g_szBody = "urn:schemas:httpmail:textdescription";
        /// <summary>
        /// EntryID has no *Ref partner in this class.
        /// </summary>
        public static readonly string g_szEntryID = "EntryID";

        /// <summary>
        /// Home address fields use MAPI property tags. Business address fields use the
        /// urn:schemas:contacts names instead.
        /// </summary>
        public static readonly string g_szHomeAddressCountryRef = "http://schemas.microsoft.com/mapi/proptag/0x3A5A001F";
        public static readonly string g_szHomeAddressCityRef = "http://schemas.microsoft.com/mapi/proptag/0x3A59001F";
        public static readonly string g_szHomeAddressStreetRef = "http://schemas.microsoft.com/mapi/proptag/0x3A5D001F";
        public static readonly string g_szHomeAddressPostalCodeRef = "http://schemas.microsoft.com/mapi/proptag/0x3A5B001F";

        public static readonly string g_szBusinessAddressCountryRef = "urn:schemas:contacts:co";
        public static readonly string g_szBusinessAddressCityRef = "urn:schemas:contacts:l";
        public static readonly string g_szBusinessAddressStreetRef = "urn:schemas:contacts:street";
        public static readonly string g_szBusinessAddressPostalCodeRef = "urn:schemas:contacts:postalcode";

        /// <summary>
        /// E-mail addresses use urn:schemas:contacts names, as the business address fields do, not
        /// MAPI tags.
        /// </summary>
        public static readonly string g_szEmail1AddressRef = "urn:schemas:contacts:email1";
        public static readonly string g_szEmail2AddressRef = "urn:schemas:contacts:email2";
        public static readonly string g_szEmail3AddressRef = "urn:schemas:contacts:email3";

        /// <summary>
        /// Each MAPI tag is 0x followed by a 16-bit property id and a 16-bit type. For example,
        /// 0x3A09001F is property 0x3A09 with type 001F, which is a Unicode string.
        /// </summary>
        public static readonly string g_szHomeTelephoneNumberRef = "http://schemas.microsoft.com/mapi/proptag/0x3A09001F";
        public static readonly string g_szHome2TelephoneNumberRef = "http://schemas.microsoft.com/mapi/proptag/0x3A2F001F";
        public static readonly string g_szBusinessTelephoneNumberRef = "http://schemas.microsoft.com/mapi/proptag/0x3A08001F";
        public static readonly string g_szBusiness2TelephoneNumberRef = "http://schemas.microsoft.com/mapi/proptag/0x3A1B001F";
        public static readonly string g_szMobileTelephoneNumberRef = "http://schemas.microsoft.com/mapi/proptag/0x3A1C001F";
        public static readonly string g_szHomeFaxNumberRef = "http://schemas.microsoft.com/mapi/proptag/0x3A25001F";
        public static readonly string g_szBusinessFaxNumberRef = "http://schemas.microsoft.com/mapi/proptag/0x3A24001F";
        public static readonly string g_szFirstNameRef = "http://schemas.microsoft.com/mapi/proptag/0x3A06001F";
        public static readonly string g_szLastNameRef = "http://schemas.microsoft.com/mapi/proptag/0x3A11001F";
        public static readonly string g_szNickNameRef = "http://schemas.microsoft.com/mapi/proptag/0x3A4F001F";
        public static readonly string g_szJobTitleRef = "http://schemas.microsoft.com/mapi/proptag/0x3A17001F";
        /// <summary>
        /// Type suffix 0002 is a 16-bit integer, 0040 is a date and time, and 001F is a Unicode
        /// string.
        /// </summary>
        public static readonly string g_szGenderRef = "http://schemas.microsoft.com/mapi/proptag/0x3A4D0002";
        public static readonly string g_szBirthdayRef = "http://schemas.microsoft.com/mapi/proptag/0x3A420040";
        public static readonly string g_szPersonalHomePageRef = "http://schemas.microsoft.com/mapi/proptag/0x3A50001F";
        public static readonly string g_szBusinessHomePageRef = "http://schemas.microsoft.com/mapi/proptag/0x3A51001F";
        public static readonly string g_szCompanyNameRef = "http://schemas.microsoft.com/mapi/proptag/0x3A16001F";

        public static readonly string g_szDepartmentRef = "http://schemas.microsoft.com/mapi/proptag/0x3A18001F";

        /// <summary>
        /// Property 0x1000 with type 001F is the plain-text body, so it is the storage reference
        /// for g_szBody.
        /// </summary>
        public static readonly string g_szBodyRef = "http://schemas.microsoft.com/mapi/proptag/0x1000001F";

        /// <summary>
        /// Must stay equal to the code of the same name in Charset.
        /// </summary>
        public static readonly string MLG_CSET_UTF8 = "1"; // UTF-8 Unicode

        /// <summary>
        /// Expected column counts for CSV rows of the directory and group kinds; group rows are
        /// described by a base count plus a separate member count.
        /// </summary>
        public const int DIR_CSV_FIELD_NUM = 4;
        public const int GROUP_CSV_FIELD_BASE_NUM = 4;
        public const int GROUP_CSV_MEM_FIELD_NUM = 2;
        /// <summary>
        /// The number of columns expected in each contact CSV row.
        /// </summary>
        public const int CONTACT_CSV_FIELD_NUM = 67;

        /// <summary>
        /// Modes a sync worker reports through ReportProgress; Form_OWSync.UpdateUIProgress reads them.
        /// </summary>
        public enum PROGRESS_MODE { SET_PROGRESS, M2O_SET_BAR_IMPORT, O2M_SET_BAR_FETCH, SET_PROGRESS2, SET_SUCCESS_ADB_MESSAGE, SET_SYNC_RESULT }

        /// <summary>
        /// A failed export, as HWR.GetContentType reports it (ContentType.CONTACTS_FAILED).
        /// </summary>
        public enum ERR { CE_M2K_EXPDIR_NOEXIST = 1 << 3 }
    }
}

namespace NLibQuarono
{
    /// <summary>
    /// Address-book error codes; Constants.g_dicADB_ERRMSG pairs each with its ADB_ERRMSG_n message.
    /// </summary>
    public enum S_ERRCODE
    {
        S_SUCCESS = 0,
        /// <summary>
        /// E_BAD_REQ is pinned to 1, and the codes after it count up in declaration order to
        /// E_ADB_MAX_EXCEED = 18. E_ADB_GROUP_NOT_FOUND is 16 and E_CUT_NOT_FOUND is 17, which
        /// matches their ADB_ERRMSG_16 and ADB_ERRMSG_17 messages. Inserting a name in the middle
        /// would renumber every later code and break that pairing.
        /// </summary>
        E_BAD_REQ = 1, E_AUTH_FAILED, E_INET_CONN_FAILED, E_INET_SEND_FAILED, E_INET_RECV_FAILED,
        E_INET_RECV_TIMEOUT, E_INET_HTTP_STATUS_FAILED, E_INET_HTTP_HEADER_FAILED, E_INET_HTTP_CONTENT_FAILED,
        E_INET_HTTP_PARAM_FAILED, E_ADB_CREATE_LOCAL_FAILED, E_ADB_UPDATE_CONTACT_FAILED, E_ADB_SERIAL_ID, E_ADB_NOEXIST_ID,
        E_ADB_GROUP_EXIST, E_ADB_GROUP_NOT_FOUND, E_CUT_NOT_FOUND, E_ADB_MAX_EXCEED,
        /// <summary>
        /// The negative codes are set explicitly, so reordering them changes nothing. They pair
        /// with the m-suffixed messages, so E_JSON_SERIALIZE = -1 uses ADB_ERRMSG_m1 and
        /// E_STRPTR_INVALID = -5 uses ADB_ERRMSG_m5.
        /// </summary>
        E_JSON_SERIALIZE = -1, E_JSGM_OUT_EDIT = -2, E_JSGM_OUT_EXIST = -3, E_JSGM_OUT_FIELD = -4, E_STRPTR_INVALID = -5
    }
}
