// Stand-in for the Windows Address Book and its COM wrapper (NKTWABLib): folders, their contacts and groups, and
// the members of each group, kept in wab.xml. Only the members the library calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Stubs;

namespace NKTWABLib
{
    public interface NKTWAB
    {
        Folder RootFolder { get; }
    }

    public class NKTWABClass : NKTWAB
    {
        public NKTWABClass()
        {
            Folder root = XmlStore.Load<Folder>(Folder.File);
            if (root == null)
            {
                root = new Folder();
                root.FolderList.Add(new Folder { Name = "Main Identity's Contacts" });
            }
            root.Attach(root);
            RootFolder = root;
        }

        public Folder RootFolder { get; }
    }

    public interface IFolderContacts
    {
        Contact Add();
    }

    /// <summary>
    /// Indexed from 1, as the address book's collections are.
    /// </summary>
    public class WabCollection<T>
    {
        internal readonly List<T> List;

        internal WabCollection(List<T> list)
        {
            List = list;
        }

        public int Count
        {
            get { return List.Count; }
        }

        public T this[int index]
        {
            get { return List[index - 1]; }
        }
    }

    public class Contacts : WabCollection<Contact>
    {
        internal Contacts(List<Contact> list) : base(list) { }
    }

    public class FolderContacts : Contacts, IFolderContacts
    {
        private readonly Folder _folder;

        internal FolderContacts(Folder folder) : base(folder.ContactList)
        {
            _folder = folder;
        }

        public Contact Add()
        {
            Contact contact = new Contact { Folder = _folder, EntryID = Guid.NewGuid().ToString("N") };
            List.Add(contact);
            return contact;
        }
    }

    public class Groups : WabCollection<Group>
    {
        private readonly Folder _folder;

        internal Groups(Folder folder) : base(folder.GroupList)
        {
            _folder = folder;
        }

        public Group Add()
        {
            Group group = new Group { Folder = _folder };
            List.Add(group);
            return group;
        }
    }

    /// <summary>
    /// The root folder is the whole store; every save writes it.
    /// </summary>
    [XmlRoot("wab")]
    public class Folder
    {
        internal const string File = "wab.xml";
        private Folder _root;

        [XmlAttribute] public string Name { get; set; }
        [XmlElement("Folder")] public List<Folder> FolderList { get; } = new List<Folder>();
        [XmlElement("Contact")] public List<Contact> ContactList { get; } = new List<Contact>();
        [XmlElement("Group")] public List<Group> GroupList { get; } = new List<Group>();

        [XmlIgnore]
        public WabCollection<Folder> Folders
        {
            get { return new WabCollection<Folder>(FolderList); }
        }

        [XmlIgnore]
        public Contacts Contacts
        {
            get { return new FolderContacts(this); }
        }

        [XmlIgnore]
        public Groups Groups
        {
            get { return new Groups(this); }
        }

        internal void Attach(Folder root)
        {
            _root = root;
            FolderList.ForEach(folder => folder.Attach(root));
            ContactList.ForEach(contact => contact.Folder = this);
            GroupList.ForEach(group => group.Folder = this);
        }

        internal void Save()
        {
            XmlStore.Save(File, _root);
        }
    }

    public class Group
    {
        internal Folder Folder;

        [XmlAttribute] public string Name { get; set; } = string.Empty;
        /// <summary>
        /// The EntryIDs of the member contacts, each as often as it was added.
        /// </summary>
        [XmlElement("Member")] public List<string> Members { get; } = new List<string>();

        [XmlIgnore]
        public Contacts Contacts
        {
            get { return new Contacts(Members.SelectMany(id => Folder.ContactList.Where(contact => contact.EntryID == id)).ToList()); }
        }

        public void AddContact(Contact contact)
        {
            Members.Add(contact.EntryID);
        }

        public void Save()
        {
            Folder.Save();
        }
    }

    /// <summary>
    /// A field that was never set reads "".
    /// </summary>
    public class Contact
    {
        internal Folder Folder;

        [XmlAttribute] public string EntryID { get; set; } = string.Empty;
        [XmlAttribute] public DateTime LastModificationTime { get; set; }
        [XmlAttribute] public string FirstName { get; set; } = string.Empty;
        [XmlAttribute] public string MiddleName { get; set; } = string.Empty;
        [XmlAttribute] public string LastName { get; set; } = string.Empty;
        [XmlAttribute] public string Email1Address { get; set; } = string.Empty;
        [XmlAttribute] public string Email2Address { get; set; } = string.Empty;
        [XmlAttribute] public string Email3Address { get; set; } = string.Empty;
        [XmlAttribute] public string BusinessTelephoneNumber { get; set; } = string.Empty;
        [XmlAttribute] public string BusinessFaxNumber { get; set; } = string.Empty;
        [XmlAttribute] public string HomeTelephoneNumber { get; set; } = string.Empty;
        [XmlAttribute] public string HomeFaxNumber { get; set; } = string.Empty;
        [XmlAttribute] public string MobileTelephoneNumber { get; set; } = string.Empty;
        [XmlAttribute] public string HomeAddressStreet { get; set; } = string.Empty;
        [XmlAttribute] public string HomeAddressCity { get; set; } = string.Empty;
        [XmlAttribute] public string HomeAddressState { get; set; } = string.Empty;
        [XmlAttribute] public string HomeAddressCountry { get; set; } = string.Empty;
        [XmlAttribute] public string HomeAddressPostalCode { get; set; } = string.Empty;
        [XmlAttribute] public string BusinessAddressStreet { get; set; } = string.Empty;
        [XmlAttribute] public string BusinessAddressCity { get; set; } = string.Empty;
        [XmlAttribute] public string BusinessAddressState { get; set; } = string.Empty;
        [XmlAttribute] public string BusinessAddressCountry { get; set; } = string.Empty;
        [XmlAttribute] public string BusinessAddressPostalCode { get; set; } = string.Empty;

        public void Save()
        {
            LastModificationTime = DateTime.Now;
            Folder.Save();
        }
    }
}
