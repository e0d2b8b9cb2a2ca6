/*
 * Starts an Outlook application and caches the contact items from the session's default contacts
 * folder. Other code reads that cache through Contacts or GetOutlookContacts. RefreshBroker
 * rebuilds it. Category lookups go straight to the live session instead of the cache.
 */
using System.Collections;
using Microsoft.Office.Interop.Outlook;

namespace HamsterSyncDll
{
    public class OutlookBroker
    {
        private Application _app;
        private ArrayList _arContacts;
        private ArrayList _arCategories;

        public Application App
        {
            get { return _app; }
        }

        public ArrayList Contacts
        {
            get { return _arContacts; }
        }

        public ArrayList Categories
        {
            get { return _arCategories; }
        }

        public OutlookBroker()
        {
            // The constructor loads contacts right away, so building a broker needs a working
            // Outlook session.
            _app = new ApplicationClass();
            RefreshBroker();
        }
        public void RefreshBroker()
        {
            // Each refresh makes new lists, so a caller still holding the old Contacts list keeps
            // the old contents.
            _arContacts = new ArrayList();
            _arCategories = new ArrayList();

            // Clear
            _arContacts.Clear();
            // GetContacts
            NameSpace outlookNS = _app.Session;
            MAPIFolder contactsFolder =
                outlookNS.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
            Items outlookItems = contactsFolder.Items;
            foreach (object item in outlookItems)
            {
                // Items in the folder that are not ContactItem, such as distribution lists, are
                // skipped.
                if (item is ContactItem)
                    _arContacts.Add(item);
            }
        }
        public ArrayList GetOutlookContacts()
        {
            return _arContacts;
        }

        /// <summary>
        /// Names are matched with exact, case-sensitive string equality. Asking for a name with no
        /// match adds that category to the session, so this lookup can change the user's category
        /// list.
        /// </summary>
        public Category GetCategoryByName(string name)
        {
            foreach (Category cat in _app.Session.Categories)
            {
                if (cat.Name == name)
                    return cat;
            }
            return CreateCategoryByName(name);
        }
        private Category CreateCategoryByName(string name)
        {
            return _app.Session.Categories.Add(name, null, null);
        }
    }
}
