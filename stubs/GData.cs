// Stand-in for the online contacts service (Google Contacts) and its GData client library: one account per file,
// google-<user>.xml, holding its password, contacts and groups. Every request checks the user and password, reads
// the file, does its work and writes it back, as a server would; what it returns is a copy, not the stored entry.
// Only the members the library calls.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Google.GData.Client;
using Google.GData.Contacts;
using Google.GData.Extensions;
using Stubs;

namespace Google.GData.Client
{
    public class RequestSettings
    {
        /// <summary>
        /// applicationName is dropped in this stub. The real RequestSettings keeps it as the
        /// application name that its requests carry.
        /// </summary>
        public RequestSettings(string applicationName, string userName, string passWord)
        {
            UserName = userName;
            PassWord = passWord;
        }

        internal string UserName { get; }
        internal string PassWord { get; }

        public bool AutoPaging { get; set; }
    }

    public class Feed<T>
    {
        internal Feed(IEnumerable<T> entries)
        {
            Entries = entries;
        }

        public IEnumerable<T> Entries { get; }
    }

    /// <summary>
    /// What contacts and groups share: an id, given on insert, and the time of the last change.
    /// </summary>
    public abstract class Entry
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public DateTime Updated { get; set; }
    }

    public class AtomId
    {
        internal AtomId(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }
}

namespace Google.GData.Contacts
{
    public static class ContactsQuery
    {
        /// <summary>
        /// Returns a made-up URN built from the user name instead of the service's contacts feed
        /// address, which the real method builds. In this stub, Insert only uses it as the prefix
        /// of new ids.
        /// </summary>
        public static string CreateContactsUri(string user)
        {
            return "urn:contacts:" + user;
        }
    }

    public static class GroupsQuery
    {
        public static string CreateGroupsUri(string user)
        {
            return "urn:groups:" + user;
        }
    }

    public class GroupMembership
    {
        [XmlAttribute] public string HRef { get; set; }
    }
}

namespace Google.GData.Extensions
{
    public static class ContactsRelationships
    {
        public const string IsHome = "http://schemas.google.com/g/2005#home";
        public const string IsWork = "http://schemas.google.com/g/2005#work";
        public const string IsMobile = "http://schemas.google.com/g/2005#mobile";
        public const string IsHomeFax = "http://schemas.google.com/g/2005#home_fax";
        public const string IsWorkFax = "http://schemas.google.com/g/2005#work_fax";
        public const string IsOther = "http://schemas.google.com/g/2005#other";
    }

    public class EMail
    {
        public EMail() { }
        public EMail(string address) { Address = address; }
        [XmlAttribute] public string Address { get; set; }
        [XmlAttribute] public string Rel { get; set; }
    }

    public class PhoneNumber
    {
        public PhoneNumber() { }
        public PhoneNumber(string value) { Value = value; }
        [XmlAttribute] public string Value { get; set; }
        [XmlAttribute] public string Rel { get; set; }
    }

    public class PostalAddress
    {
        public PostalAddress() { }
        public PostalAddress(string value) { Value = value; }
        [XmlAttribute] public string Value { get; set; }
        [XmlAttribute] public string Rel { get; set; }
    }

    public class IMAddress
    {
        public IMAddress() { }
        public IMAddress(string address) { Address = address; }
        [XmlAttribute] public string Address { get; set; }
        [XmlAttribute] public string Rel { get; set; }
    }
}

namespace Google.Contacts
{
    public class Contact : Entry
    {
        [XmlAttribute] public string Title { get; set; } = string.Empty;
        [XmlElement("GroupMembership")] public List<GroupMembership> GroupMembership { get; } = new List<GroupMembership>();
        [XmlElement("EMail")] public List<EMail> Emails { get; } = new List<EMail>();
        [XmlElement("PhoneNumber")] public List<PhoneNumber> Phonenumbers { get; } = new List<PhoneNumber>();
        [XmlElement("IMAddress")] public List<IMAddress> IMs { get; } = new List<IMAddress>();
        [XmlElement("PostalAddress")] public List<PostalAddress> PostalAddresses { get; } = new List<PostalAddress>();

        [XmlIgnore]
        public Contact ContactEntry
        {
            get { return this; }
        }
    }

    public class Group : Entry
    {
        [XmlAttribute] public string Title { get; set; }

        [XmlIgnore]
        public GroupEntry GroupEntry
        {
            get { return new GroupEntry(Id); }
        }
    }

    public class GroupEntry
    {
        internal GroupEntry(string id)
        {
            Id = new AtomId(id);
        }

        public AtomId Id { get; }
    }

    /// <summary>
    /// The file behind one account.
    /// </summary>
    [XmlRoot("account")]
    public class Account
    {
        [XmlAttribute] public string Password { get; set; }
        [XmlElement("Group")] public List<Group> Groups { get; } = new List<Group>();
        [XmlElement("Contact")] public List<Contact> Contacts { get; } = new List<Contact>();

        internal List<T> Entries<T>()
        {
            return (List<T>)(typeof(T) == typeof(Group) ? (object)Groups : Contacts);
        }
    }

    public class ContactsRequest
    {
        private readonly RequestSettings _settings;

        public ContactsRequest(RequestSettings settings)
        {
            _settings = settings;
        }

        private string File
        {
            get { return "google-" + _settings.UserName + ".xml"; }
        }

        private Account SignIn()
        {
            Account account = XmlStore.Load<Account>(File);
            if (account == null || account.Password != _settings.PassWord)
                throw new UnauthorizedAccessException("Sign-in refused for " + _settings.UserName);
            return account;
        }

        private static int IndexOf<T>(List<T> entries, string id) where T : Entry
        {
            int index = entries.FindIndex(entry => entry.Id == id);
            if (index < 0)
                throw new KeyNotFoundException("No entry " + id);
            return index;
        }

        /// <summary>
        /// Returns every stored contact in one feed whatever AutoPaging says. In the real library,
        /// with AutoPaging off, the feed gives only the first page of results.
        /// </summary>
        public Feed<Contact> GetContacts()
        {
            return new Feed<Contact>(SignIn().Contacts);
        }

        public Feed<Group> GetGroups()
        {
            return new Feed<Group>(SignIn().Groups);
        }

        public T Insert<T>(Uri feed, T entry) where T : Entry
        {
            Account account = SignIn();
            T stored = XmlStore.Copy(entry);
            stored.Id = feed.OriginalString + ":" + Guid.NewGuid().ToString("N");
            stored.Updated = DateTime.Now;
            account.Entries<T>().Add(stored);
            XmlStore.Save(File, account);
            return stored;
        }

        public T Update<T>(T entry) where T : Entry
        {
            Account account = SignIn();
            List<T> entries = account.Entries<T>();
            T stored = XmlStore.Copy(entry);
            stored.Updated = DateTime.Now;
            entries[IndexOf(entries, entry.Id)] = stored;
            XmlStore.Save(File, account);
            return stored;
        }

        public void Delete<T>(T entry) where T : Entry
        {
            Account account = SignIn();
            List<T> entries = account.Entries<T>();
            entries.RemoveAt(IndexOf(entries, entry.Id));
            XmlStore.Save(File, account);
        }

        public T Retrieve<T>(Uri id) where T : Entry
        {
            List<T> entries = SignIn().Entries<T>();
            return entries[IndexOf(entries, id.OriginalString)];
        }
    }
}
