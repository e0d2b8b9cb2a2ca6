/*
 * Wraps a Google Contacts request object built from an application name and credentials, and keeps
 * local lists of the account's contacts and groups. The constructor fills both lists through
 * RefreshBroker, so construction fails with FailConnectException when the server cannot be read.
 * Insert, update and delete of contacts go straight to the server and leave the cached contact
 * list as it is. Group lookup by title searches the cached groups, and a missing group is created
 * and added to the cache.
 */
using System;
using Google.GData.Client;
using Google.Contacts;
using Google.GData.Contacts;
using Google.GData.Extensions;
using System.Collections;

namespace HamsterSyncDll
{
    public class GoogleBroker
    {
        private string _applicationName;
        private string _userName;
        private string _passWord;
        private RequestSettings _rs;
        private ContactsRequest _cr;
        private ArrayList _arContacts;
        private ArrayList _arGroups;

        public ArrayList Contacts
        {
            get { return _arContacts; }
        }

        public ArrayList Groups
        {
            get { return _arGroups; }
        }

        public GoogleBroker(string applicationName, string userName, string passWord)
        {
            _applicationName = applicationName;
            _userName = userName;
            _passWord = passWord;

            _rs = new RequestSettings(_applicationName, _userName, _passWord);
            // Lets enumeration of a feed's Entries follow every page instead of stopping at the
            // first.
            _rs.AutoPaging = true;
            _cr = new ContactsRequest(_rs);

            _arContacts = new ArrayList();
            _arGroups = new ArrayList();
            
            RefreshBroker();
        }

        public void CreateConact(Contact newContact)
        {
            Uri feedUri = new Uri(ContactsQuery.CreateContactsUri("default"));
            _cr.Insert<Contact>(feedUri, newContact);
        }

        public void DeleteConact(Contact contact)
        {
            _cr.Delete<Contact>(contact);
        }

        public void UpdateConact(Contact contact)
        {
            _cr.Update<Contact>(contact);
        }

        /// <summary>
        /// Contacts is cleared before the fetch, so a failed contact fetch leaves that list empty
        /// or partly filled while Groups keeps its earlier entries.
        /// </summary>
        public void RefreshBroker()
        {
            try
            {
                Contacts.Clear();
                Feed<Contact> cf = _cr.GetContacts();
                foreach (Contact c in cf.Entries)
                {
                    _arContacts.Add(c);
                }

                Groups.Clear();
                Feed<Group> gf = _cr.GetGroups();
                foreach (Group g in gf.Entries)
                {
                    _arGroups.Add(g);
                }
            }
            catch (Exception)
            {
                // The original exception is not attached as the inner exception.
                throw new FailConnectException();
            }
        }

        /// <summary>
        /// Reads the group from the server on every call rather than from the cached Groups.
        /// </summary>
        public Group GetGroupByHRef(string HRef)
        {
            return _cr.Retrieve<Group>(new Uri(HRef));
        }

        private Group CreateGroupByTitle(string title)
        {
            Group g = new Group();
            g.Title = title;
            Group result = null;
            try
            {
                result = _cr.Insert<Group>(new Uri(GroupsQuery.CreateGroupsUri("default")), g);
                Groups.Add(result);
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e);
            }
            return result;
        }

        /// <summary>
        /// Exact, case-sensitive title match over the cached groups, where the first hit wins. With
        /// no match the group is inserted on the server, and null is returned if that insert
        /// throws.
        /// </summary>
        public Group GetGroupByTitle(string title)
        {
            foreach(Group g in Groups)
            {
                if(g.Title == title)
                {
                    return g;
                }
            }

            return CreateGroupByTitle(title);
        }
    }
}
