/*
 * Serves the contact window's WebView2 page. It reads the login settings, adds picked contacts as
 * recipients of the mail being written, and keeps contact lists as files in the cache folder. It
 * also loads and searches an address book through the form's M2KSession. Address-book loading has
 * two layers: nGetABDirS loads synchronously and may start tBgABPreLoad on a new thread,
 * nStartABRunBg starts that thread alone, and nStsABRunBg polls the run held in the session's
 * pool. Session work runs inside lock(m2k_session), so script calls and the background thread take
 * turns. Each pool entry got from zNF or a successful zF is paired with a zRmRef.
 */
using Microsoft.Office.Interop.Outlook;
using Microsoft.Web.WebView2.WinForms;
using Quarono.XLib;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Exception = System.Exception;



namespace Quarono.UI
{
    /// <summary>
    /// One contact in the JSON given to ContactsAdd: Email is the address, and Nk, when non-empty,
    /// becomes the display name.
    /// </summary>
    public class JContact
    {
        public string Email { get; set; }  //nk can be empty
        public string Nk { get; set; }
    }
    /// <summary>
    /// RecipType is compared case-sensitively with "To", "CC" and "BCC"; any other value, or none,
    /// leaves the contacts as To recipients.
    /// </summary>
    public class JContactsAdd
    {
        public string RecipType { get; set; }
        public JContact[] ContactS { get; set; }
    }



    [ComVisible(true)]
    public class ScriptManagerWV2_Contact : ScriptManagerWV2_Base
    {
        public ScriptManagerWV2_Contact(UWebVw2Base vForm, WebView2 vWV2) : base (vForm ,vWV2) { }



        //--------------------------------------------------------
        //      for Read:
        public string nReadSetting()
        {
            // Name and password are kept in the account as byte arrays and pass through
            // Crypt.Decrypt before they go into the JSON.
            JSettingM2K jsm2k = new JSettingM2K();

            jsm2k.Srv = mForm.m_Account.GetLoginHost();
            jsm2k.Usr = Crypt.Decrypt(mForm.m_Account.GetName());
            jsm2k.Pwd = Crypt.Decrypt(mForm.m_Account.GetData());
            jsm2k.SSL = mForm.m_Account.GetSSL();

            return Newtonsoft.Json.JsonConvert.SerializeObject(jsm2k);
        }


        /// <summary>
        /// mForm must be a UContact, or the cast throws.
        /// </summary>
        public void GoSetting()
        {
            ((UContact)mForm).goSetting();
        }






        //--------------------------------------------------------
        //      for Write:
        public int ContactsAdd(string jstr)
        {
            // The raw JSON is logged before parsing, so it is on record even when parsing fails;
            // parsing sits outside the try, so malformed JSON is not caught here.
            if (ThisAddIn.g_bDebugMode)
            {
                string szDebug = String.Format("Do_ContactsAdd: ParamJ='{0}'\n", jstr);
                ThisAddIn.g_log.Printf(true, szDebug);
            }
            var jrv = Newtonsoft.Json.JsonConvert.DeserializeObject<JContactsAdd>(jstr);

            // Failures outside the per-contact loop are only logged, and the method still returns
            // 0. These include having no active Inspector or a current item that is not a
            // MailItem.
            try
            {
                int xRepTyp = (int)OlMailRecipientType.olTo;
                if (jrv.RecipType == "To") xRepTyp = (int)OlMailRecipientType.olTo;
                else if (jrv.RecipType == "CC") xRepTyp = (int)OlMailRecipientType.olCC;
                else if (jrv.RecipType == "BCC") xRepTyp = (int)OlMailRecipientType.olBCC;

                if (ThisAddIn.g_bDebugMode)
                {
                    string szDebug = String.Format("Do_ContactsAdd: ParamN='{0},{1}'\n", xRepTyp, jrv.ToString());
                    ThisAddIn.g_log.Printf(true, szDebug);
                }

                // The recipients go to the item shown in the active Inspector window.
                Inspector inp = Globals.ThisAddIn.Application.ActiveInspector();
                MailItem mli = (MailItem)inp.CurrentItem;

                String szFailMessg = ThisAddIn.g_rm.GetString("MSG_ADD_RECPT_FAIL");
                bool bFail = false;
                // Each contact is added on its own, so one bad address does not stop the rest; the
                // failures are gathered into one message shown after the loop.
                foreach (var jrs in jrv.ContactS)
                {
                    string eme = jrs.Email;
                    try
                    {
                        String nk = jrs.Nk;
                        if (nk != null && nk.Length > 0)
                        {
                            // A name holding a quote, angle bracket or comma would break the
                            // quoted "name" <address> form, so such a name is dropped and the bare
                            // address is added.
                            if (nk.IndexOf('"') < 0 && nk.IndexOf('<') < 0 && nk.IndexOf('>') < 0
                                && nk.IndexOf(',') < 0
                                )
                            //仅当无 " < > , 时处理。
                            {
                                //0x28 '(' => '（' , 0x29 ')' => '）'
                                nk = System.Text.RegularExpressions.Regex.Replace(nk, @"\)", @"）");
                                nk = System.Text.RegularExpressions.Regex.Replace(nk, @"\(", @"（");

                                //这里前面不能是空格。
                                eme = "\"" + nk + " \" <" + jrs.Email + ">";
                            }
                        }

                        // Add takes the text as typed, Type sets To, CC or BCC, and Resolve
                        // matches it against the address books; an exception from any of these
                        // counts as a failure for this contact.
                        Recipient n_riRecipient = mli.Recipients.Add(eme);
                        n_riRecipient.Type = xRepTyp;

                        n_riRecipient.Resolve();
                    }
                    catch (Exception xE)
                    {
                        ThisAddIn.g_log.Printf(true, string.Format("AddMailsWithoutForm: ERRMSG='{0}'", xE.Message));
                        if (!bFail) bFail = true;
                        // The failure list shows the string that was added, so a formatted contact
                        // appears with its display name.
                        szFailMessg += "\n   " + eme;
                    }
                }
                if (bFail)
                {
                    MessageBox.Show(szFailMessg);
                }
            }
            catch (Exception e)
            {
                ThisAddIn.g_log.Printf(true, string.Format("AddMailsWithoutForm: ERRMSG='{0}'", e.Message));
            }

            return 0;
        }




        //====================================
        public int nSaveContactList(string n, int i, string v)
        {
            try
            {
                // A name holding a slash or backslash is refused with -1, so the file name cannot
                // reach outside the cache folder.
                if (!IsContactListName(n))
                {
                    ThisAddIn.g_log.Printf(true, string.Format("nSaveContactList: BADNAME='{0}'", n));
                    return -1;
                }
                string szFile;
                string szStr;
                // i == 0 stores the finished list: the work file ContactList_W_<n> is deleted, and
                // v is written to ContactList_<n>. Any other i writes "i,v" to the work file; for
                // example, i = 3 and v = [..] give "3,[..]", which nLoadContactList splits at the
                // first comma.
                if (i == 0)
                {
                    szFile = Log.g_szLogFolder + "cache/ContactList_W_" + n;
                    if (File.Exists(szFile))
                    {
                        File.Delete(szFile);
                    }
                    szFile = Log.g_szLogFolder + "cache/ContactList_" + n;
                    szStr = v;
                }
                else
                {
                    szFile = Log.g_szLogFolder + "cache/ContactList_W_" + n;
                    szStr = i + "," + v;
                }
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("nSaveContactList: FPath='{0}', V=*{1}*", szFile, v));
                // Opening a StreamWriter on a path replaces any existing file, so each file keeps
                // only the latest value, written as one line for ReadLine to get back.
                StreamWriter oFW = new StreamWriter(szFile);
                if (oFW == null)
                {
                    ThisAddIn.g_log.Printf(true, string.Format("nSaveContactList: FAILED='{0}'", szFile));
                    return -1;
                }

                try { oFW.WriteLine(szStr); }
                finally { oFW.Close(); }
                return 0;
            }
            catch (Exception e)
            {
                ThisAddIn.g_log.Printf(true, string.Format("nSaveContactList: ERRMSG='{0}'", e.Message));
            }

            // Any I/O exception, such as a missing cache folder, is logged and gives -1.
            return -1;
        }
        /// <summary>
        /// True when n has no slash or backslash.
        /// </summary>
        private static bool IsContactListName(string n)
        {
            return n == null || n.IndexOfAny(new[] { '/', '\\' }) < 0;
        }
        /// <summary>
        /// Returns JSON built by hand, where r tells which files exist: 1 none, 0 or 8 only the
        /// finished list, 17 only the work file, 16 both. A bad name or any exception gives null.
        /// Stored values are inserted as they are, so they must already be JSON text.
        /// </summary>
        public string nLoadContactList(string n, int sst)
        {
            try
            {
                if (!IsContactListName(n))
                {
                    ThisAddIn.g_log.Printf(true, string.Format("nLoadContactList: BADNAME='{0}'", n));
                    return null;
                }
                string szFile = Log.g_szLogFolder + "cache/ContactList_W_" + n;
                ThisAddIn.g_log.Printf(ThisAddIn.g_bDebugMode, string.Format("nLoadContactList: FPath='{0}'", szFile));
                if (!File.Exists(szFile))
                {
                    szFile = Log.g_szLogFolder + "cache/ContactList_" + n;
                    if (!File.Exists(szFile))
                    {
                        return "{\"r\":1}";
                    }

                    //------------------------------------------
                    StreamReader oSRAB = new StreamReader(szFile);
                    string szDataABD;
                    try { szDataABD = oSRAB.ReadLine(); }
                    finally { oSRAB.Close(); }
                    // A stored "null" is sent as an empty array.
                    if (szDataABD == "null") szDataABD = "[]";

                    // The "to" field is sst minus the file's age in whole seconds. For example,
                    // with sst = 600, a file written 700 s ago gives to = -100 and r = 8, and one
                    // written 100 s ago gives to = 500 and r = 0.
                    DateTime lwT = File.GetLastWriteTime(szFile);
                    TimeSpan tSr = DateTime.Now - lwT;
                    int tSi = (int)(tSr.TotalSeconds);
                    sst -= tSi;
                    int r = 0;
                    if (sst < 0) r = 8;

                    return string.Format("{{\"r\":{0},\"data\":{1},\"to\":{2}}}", r, szDataABD, sst);
                }

                //-----------------------------------------------
                var szData = "[]";
                var szDataW = "[]";
                StreamReader oSR = new StreamReader(szFile);
                try { szDataW = oSR.ReadLine(); }
                finally { oSR.Close(); }
                // The work line splits at its first comma into iW and dataW, so "3,[..]" gives iW
                // 3 and dataW [..]. A line with no comma makes Substring throw, which ends in the
                // catch and returns null.
                int n2 = szDataW.IndexOf(',');
                string szIfW = szDataW.Substring(0, n2);
                szDataW = szDataW.Substring(n2 + 1);

                szFile = Log.g_szLogFolder + "cache/ContactList_" + n;
                if (!File.Exists(szFile))
                {
                    return string.Format("{{\"r\":17,\"iW\":{0},\"dataW\":{1}}}", szIfW, szDataW);
                }

                StreamReader oSR2 = new StreamReader(szFile);
                try { szData = oSR2.ReadLine(); }
                finally { oSR2.Close(); }
                return string.Format("{{\"r\":16,\"iW\":{0},\"dataW\":{1},\"data\":{2}}}", szIfW, szDataW, szData);
            }
            catch (Exception e)
            {
                ThisAddIn.g_log.Printf(true, string.Format("nLoadContactList: ERRMSG='{0}'", e.Message));
            }

            return null;
        }




        //------------------------------------------------------
        //------------------------------------------------------
        public override void aOpenSession(string aR)
        {
            // tInitSession26 runs on a new thread so the script call returns at once; nothing here
            // waits for it.
            Thread t = new Thread(() =>
            {
                mForm.tInitSession26(aR);
            });
            t.Start();
        }








        //---------------------------------------------------------
        public void tBgABPreLoad(M2KRunABId vRun)
        {
            // Runs on its own thread. downloadAbId("T.") gives 9 (passed on as is), 0 (compared
            // with the current files) or anything else (reported as -1), and zRunOver always
            // receives the final code.
            vRun.zRunStarted();
            vRun.PrintD("LoadAB:BG:I");

            M2KSession m2k_session = mForm.m_m2k_session;
            string szFnPfx = null;
            int nRet = vRun.downloadAbId("T.");
            vRun.PrintE(nRet != 0, "LoadAB:BG:DD:" + vRun.m_AbId + ":" + nRet);
            switch (nRet)
            {
                case 9:
                    break;

                case 0:
                    szFnPfx = vRun.m_fnamepfx;
                    // Under the session lock, three file sets share the prefix: T.<pfx> from the
                    // download, N.<pfx> for new data and <pfx> for the data in use.
                    lock (m2k_session)
                    {
                        string szPathNFN = m2k_session.mBaseDir + "T." + szFnPfx;
                        string szPiFN = m2k_session.mBaseDir + "N." + szFnPfx;
                        string szPtFN = m2k_session.mBaseDir + szFnPfx;
                        if (File.Exists(szPtFN + ".ulist"))
                        {
                            // When the current .ulist exists and both downloaded lists compare
                            // equal to the current ones, only the current .ulist's write time is
                            // refreshed and the result is 0; the T. files stay in place.
                            if (Common.XLib.FileCompare.compare(szPathNFN + ".ulist", szPtFN + ".ulist")
                                && Common.XLib.FileCompare.compare(szPathNFN + ".dlist", szPtFN + ".dlist")
                                )
                            {
                                vRun.PrintD("LoadAB:BG:OVER:NC:" + szPathNFN);
                                File.SetLastWriteTime(szPtFN + ".ulist", System.DateTime.Now);
                                nRet = 0;
                                goto LL0;
                            }
                        }
                        // Otherwise the downloaded .dlist and .ulist replace any N. files, and the
                        // result is 1. Existing targets are deleted first, because File.Move
                        // throws when the target exists.
                        string szNFN = szPiFN + ".dlist";
                        if (File.Exists(szNFN)) File.Delete(szNFN);
                        File.Move(szPathNFN + ".dlist", szNFN);
                        szNFN = szPiFN + ".ulist";
                        if (File.Exists(szNFN)) File.Delete(szNFN);
                        File.Move(szPathNFN + ".ulist", szNFN);
                        vRun.Print("LoadAB:BG:OVER:DD2NEW:" + szNFN);
                        nRet = 1;
                    }
LL0:
                    break;

                default:
                    nRet = -1;
                    //--------------
                    goto ExitLabel;
            }

ExitLabel:
            vRun.zRunOver(nRet);
            return;
        }






        //:::::::::::::::::::::::::::::::::::::::::::::::
        public string nStsABRunBg(string vAbId)
        {
            // zF finds the run for this address-book id; with none, aRet is 4.
            M2KRunABId runab = mForm.m_m2k_session.m_runab_pool.zF(vAbId);
            string rsl;
            if (runab==null)
            {
                rsl = "{\"aRet\":4}";
                return rsl;
            }

            // TCHKED is whole seconds since the run ended, and TRUN is the run's length in seconds
            // with milliseconds kept; a run of 2500 ms gives 2.5.
            int TCHKED = (int)((System.DateTime.Now - runab.mz_tOver).TotalMilliseconds)/1000;
            float TRUN = (int)((runab.mz_tOver - runab.tBeg).TotalMilliseconds)/1000.0f;

            // Until mz_stat reaches 9, only the stat is returned, with aRet 1; at 9, the result,
            // run time and seconds since the end go out with aRet 0.
            if (runab.mz_stat != 9)
            {
                rsl = "{\"aRet\":1,\"stat\":" + runab.mz_stat + "}";
            }
            else
            {
                var szFnPfx = runab.m_fnamepfx;
                // A result of 1 means new files were moved to N.<pfx>. If N.<pfx>.ulist is gone by
                // now, the stored result becomes 2, so later polls also report 2.
                if (runab.mz_result == 1
                    && !File.Exists(runab.m_session.mBaseDir + "N." + szFnPfx + ".ulist")
                )
                {
                    runab.mz_result = 2;
                }
                // InvariantCulture keeps a dot as the decimal separator, so the JSON number is
                // valid under any locale.
                rsl = "{\"aRet\":0,\"rslt\":" + runab.mz_result + ",\"trun\":" + TRUN.ToString(CultureInfo.InvariantCulture) + ",\"tchked\":" + TCHKED + "}";
            }

            // Releases the entry got from the successful zF lookup; the null branch returned
            // before taking one.
            runab.zRmRef();
            return rsl;
        }


        public void nStartABRunBg(string vAbId, int vAbType)
        {
            ctor();

            M2KSession m2k_session = mForm.m_m2k_session;
            // zNF finds or adds the pool entry; mz_stat 0 means no run is active for this id.
            var runab = m2k_session.m_runab_pool.zNF(vAbId); //addr+1
            if (runab.mz_stat != 0)
            {
                G.g_log.PrintD("@tBG:"+runab.tId+":LoadAB:tBgABPreLoad:BeenRunning:" + runab.mz_stat);
                // A run that is already active is left alone, and only this call's entry is
                // released.
                runab.zRmRef(); //rel: m2k_session.m_runab_pool - addr
                return;
            }
            // Marking the entry before the thread starts makes a second call see a nonzero mz_stat
            // and return.
            runab.mz_stat = 1; //变1时，不能释放，只能像下面这样注销 runab1。
            runab.ctor(tBeg, m2k_session.mSite, vAbId, vAbType, m2k_session);
            Thread t = new Thread(() =>
            {
                tBgABPreLoad(runab);
            });
            // ManagedThreadId is assigned when the Thread is constructed, so tId is set before the
            // thread runs.
            var n = t.ManagedThreadId;
            runab.tId = n;
            PrintD("->"+n+":LoadAB:tBgABPreLoad:NewStart");
            t.Start();
        }





        public string nGetABDirS(string vAbId, int vAbType)
        {
            // Loads the address book synchronously through a separate runab1 and answers with the
            // directory JSON; codes 2 and 101 also start tBgABPreLoad.
            ctor();

            JM2KRet_Data jrd = new JM2KRet_Data();

            M2KSession m2k_session = mForm.m_m2k_session;
            Quarono.XLib.M2KRunABId runab1 = new Quarono.XLib.M2KRunABId();
            runab1.ctor(tBeg, m2k_session.mSite, vAbId, vAbType, m2k_session);

            int nRet = 0;
            string szEMsg = "*";
            var runab = m2k_session.m_runab_pool.zNF(vAbId);
            try
            {
                string szDir;
                lock (m2k_session)
                {
                    // With no run active, 0 releases the pool entry and starts nothing. Codes 2
                    // and 101 copy runab1 into the pool entry, mark it running and start
                    // tBgABPreLoad with it. Any other code releases the entry and fails.
                    if (runab.mz_stat == 0)
                    {
                        nRet = runab1.loadAbId_S();
                        if (nRet == 0)
                        {
                            runab.PrintD(":LoadAB:" + nRet + ":NoBG");
                            runab.zRmRef();
                        }
                        else if (nRet == 2 || nRet == 101)
                        {
                            runab.ctorF(runab1); //lock.
                            runab.mz_stat = 1;
                            Thread t = new Thread(() => { tBgABPreLoad(runab); }); //runab现在在队列了。是一样的。
                            var n = t.ManagedThreadId;
                            runab.tId = n;
                            runab1.PrintD("->" + n + ":LoadAB:" + nRet + ":tBgABPreLoad:NewStart");
                            t.Start();
                        }
                        else
                        {
                            runab.zRmRef();
                            goto Label_ErrOut;
                        }
                    }
                    else
                    {
                        // With a run already active, its entry is released and the synchronous
                        // load still runs; codes 0, 2 and 101 answer normally with no new thread.
                        runab.zRmRef();
                        nRet = runab1.loadAbId_S();
                        runab1.PrintD(":LoadAB:" + nRet + ":tBgABPreLoad:BgRunning@" + runab.tId);
                        {
                            if (nRet == 0 || nRet == 2 || nRet == 101) goto Label_StartBy_Runab;
                            else goto Label_ErrOut;
                        }
                    }
                }

// For code 101, data is an empty string; for 0 and 2, it is the session's directory JSON from
// jOutAbDirA. aRet carries the load code.
Label_StartBy_Runab:
                if (nRet == 101) szDir = "";
                else szDir = m2k_session.jOutAbDirA();
                jrd.aRet = nRet;
                jrd.data = szDir;
                string jga = Newtonsoft.Json.JsonConvert.SerializeObject(jrd);
                PrintD("nGetABDirS:Over:OK:" + vAbId + ":" + nRet);
                return jga;
            }
            catch (Exception e)
            {
                // Any exception gives aRet -1 with data of the exception text, the id and -34.
                nRet = -34;
                szEMsg = e.ToString();
            }
// Refused load codes arrive here with szEMsg still "*", so code 5 for id abc gives data "*:abc:5".
Label_ErrOut:
            jrd.aRet = -1;
            jrd.data = szEMsg + ":" + vAbId + ":" + nRet;
            string jge = Newtonsoft.Json.JsonConvert.SerializeObject(jrd);
            runab.Print("nGetABDirS:Over:ERR:" + vAbId + ":" + nRet);
            return jge;
        }






        //------------------------------------
        public string nGetDirContactS(string viDir)
        {
            JM2KRet_Data jrd = new JM2KRet_Data();

            M2KSession m2k_session = mForm.m_m2k_session;

            try
            {
                // viDir must parse as an integer; anything else throws and is answered as aRet -34
                // with the exception text. The lock keeps a background load from changing the
                // session while jOutDirContactsA reads it.
                lock (m2k_session)
                {
                    //--------------
                    int iDir = int.Parse(viDir);
                    var jga = m2k_session.jOutDirContactsA(iDir);
                    jrd.aRet = 0;
                    jrd.data = jga;
                    return Newtonsoft.Json.JsonConvert.SerializeObject(jrd);
                }
            }
            catch (Exception e)
            {
                jrd.aRet = -34;
                jrd.data = e.ToString();
                return Newtonsoft.Json.JsonConvert.SerializeObject(jrd);
            }
        }
        public string nContactSearch(string vQuery, int n)
        {
            JM2KRet_Data jrd = new JM2KRet_Data();

            // The RunT goes to j2OutSearchUsr and logs the end of the search.
            RunT t = new RunT();
            t.ctor();

            M2KSession m2k_session = mForm.m_m2k_session;

            try
            {
                lock (m2k_session)
                {
                    int nRet;
                    //--------------
                    nRet = m2k_session.startSearchUsr(vQuery);
                    // A nonzero code from startSearchUsr is sent as aRet with data "EmptyResult".
                    // Otherwise j2OutSearchUsr writes the result JSON, taking n as given, and its
                    // code becomes aRet.
                    if (nRet != 0)
                    {
                        jrd.aRet = nRet;
                        jrd.data = "EmptyResult";
                    }
                    else
                    {
                        string jga;
                        nRet = m2k_session.j2OutSearchUsr(out jga, n, t);
                        jrd.aRet = nRet;
                        jrd.data = jga;
                    }
                    string jget = Newtonsoft.Json.JsonConvert.SerializeObject(jrd);
                    t.PrintD("SearchOver:" + jrd.aRet);
                    return jget;
                }
            }
            catch (Exception e)
            {
                // Exceptions give aRet -34 with the exception text, in the same form as
                // nGetDirContactS.
                jrd.aRet = -34;
                jrd.data = e.ToString();
                return Newtonsoft.Json.JsonConvert.SerializeObject(jrd);
            }
        }
    }
}
