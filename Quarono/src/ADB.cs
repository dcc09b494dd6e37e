/*
 * Holds one ADB record as plain mutable state: an id, type and name, three checksum strings, a
 * changed flag, and a contact byte buffer with its length. The class does no checking or
 * computing. Each getter returns the stored field and each setter overwrites it, so callers decide
 * when checksums are compared or the changed flag is set. The full constructor sets every field at
 * once. The empty one starts the id, type, name, original and new checksums as empty strings, the
 * buffer as null and the length as zero.
 */
namespace Quarono
{
    public class ADB
    {
        private string g_szADBId;
        private string g_szADBType;
        private string g_szADBName;
        private string g_szOrigChkSum;
        private string g_szNewChkSum;
        private string g_szSaveChkSum;
        private bool g_bChanged;
        /// <summary>
        /// Contact data is kept with a separate length in g_nContactsLen; nothing here checks that
        /// length against the array's size.
        /// </summary>
        private byte[] g_pbtContacts;
        private int g_nContactsLen;

        public ADB()
        {
            g_szADBId = g_szADBType = g_szADBName = g_szOrigChkSum = g_szNewChkSum = string.Empty;
            g_bChanged = false;
            g_pbtContacts = null;
            g_nContactsLen = 0;
        }

        public ADB(string szADBId, string szADBType, string szADBName, string szOrigChkSum, string szNewChkSum, string szSaveChkSum,
            bool bChanged, byte[] pbtContacts, int nContactsLen)
        {
            g_szADBId = szADBId;
            g_szADBType = szADBType;
            g_szADBName = szADBName;
            g_szOrigChkSum = szOrigChkSum;
            g_szNewChkSum = szNewChkSum;
            g_szSaveChkSum = szSaveChkSum;
            g_bChanged = bChanged;
            g_pbtContacts = pbtContacts;
            g_nContactsLen = nContactsLen;
        }

        public string getADBId()
        {
            return g_szADBId;
        }

        public string getADBType()
        {
            return g_szADBType;
        }

        public string getADBName()
        {
            return g_szADBName;
        }

        public string getOrigChkSum()
        {
            return g_szOrigChkSum;
        }

        public string getNewChkSum()
        {
            return g_szNewChkSum;
        }

        public string getSaveChkSum()
        {
            return g_szSaveChkSum;
        }

        public bool ifChanged()
        {
            return g_bChanged;
        }

        public byte[] getContacts()
        {
            return g_pbtContacts;
        }

        public int getContactsLen()
        {
            return g_nContactsLen;
        }

        public void setADBId(string szADBId)
        {
            g_szADBId = szADBId;
        }

        public void setADBType(string szADBType)
        {
            g_szADBType = szADBType;
        }

        public void setADBName(string szADBName)
        {
            g_szADBName = szADBName;
        }

        public void setOrigChkSum(string szOrigChkSum)
        {
            g_szOrigChkSum = szOrigChkSum;
        }

        public void setNewChkSum(string szNewChkSum)
        {
            g_szNewChkSum = szNewChkSum;
        }

        public void setSaveChkSum(string szSaveChkSum)
        {
            g_szSaveChkSum = szSaveChkSum;
        }

        public void setChanged(bool bChanged)
        {
            g_bChanged = bChanged;
        }

        /// <summary>
        /// Sets the buffer and its length together so the pair stays in step. The array is stored
        /// by reference, so later changes the caller makes to it show through getContacts.
        /// </summary>
        public void setContacts(byte[] pbtContacts, int nContactsLen)
        {
            g_pbtContacts = pbtContacts;
            g_nContactsLen = nContactsLen;
        }
    }
}
