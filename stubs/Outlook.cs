// Stand-in for the Outlook desktop program and its COM interop (Microsoft.Office.Interop.Outlook): the contacts
// folder and the categories, kept in outlook.xml. Only the members the library calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Stubs;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderContacts }

    public enum OlItemType { olContactItem }

    public interface Application
    {
        NameSpace Session { get; }
        object CreateItem(OlItemType itemType);
    }

    public class ApplicationClass : Application
    {
        private readonly OutlookStore _store = OutlookStore.Open();

        public NameSpace Session
        {
            get { return new NameSpace(_store); }
        }

        /// <summary>
        /// The new item is unsaved: it joins the contacts folder on its first Save.
        /// </summary>
        public object CreateItem(OlItemType itemType)
        {
            return new ContactItem { Store = _store };
        }
    }

    public class NameSpace
    {
        private readonly OutlookStore _store;

        internal NameSpace(OutlookStore store)
        {
            _store = store;
        }

        public Categories Categories
        {
            get { return new Categories(_store); }
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            // The folder argument is ignored and the contacts store is always returned, whereas
            // Outlook returns the default folder of the requested kind.
            return new MAPIFolder(_store);
        }
    }

    public class MAPIFolder
    {
        private readonly OutlookStore _store;

        internal MAPIFolder(OutlookStore store)
        {
            _store = store;
        }

        public Items Items
        {
            get { return new Items(_store.ContactList); }
        }
    }

    public class Items : IEnumerable
    {
        private readonly List<ContactItem> _items;

        internal Items(List<ContactItem> items)
        {
            // Copying the list makes this Items a snapshot, so items saved later do not appear in
            // it. Outlook's Items collection follows the folder's current contents.
            _items = new List<ContactItem>(items);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }

    public class Categories : IEnumerable
    {
        private readonly OutlookStore _store;

        internal Categories(OutlookStore store)
        {
            _store = store;
        }

        public IEnumerator GetEnumerator()
        {
            return _store.CategoryList.GetEnumerator();
        }

        public Category Add(string name, object color, object shortcutKey)
        {
            // color and shortcutKey are ignored here, whereas Outlook applies them to the new
            // category.
            Category category = new Category { Name = name };
            _store.CategoryList.Add(category);
            _store.Save();
            return category;
        }
    }

    public class Category
    {
        [XmlAttribute] public string Name { get; set; }
    }

    /// <summary>
    /// A field that was never set reads null.
    /// </summary>
    public class ContactItem
    {
        internal OutlookStore Store;

        [XmlAttribute] public string EntryID { get; set; }
        [XmlAttribute] public DateTime LastModificationTime { get; set; }
        [XmlAttribute] public string FirstName { get; set; }
        [XmlAttribute] public string MiddleName { get; set; }
        [XmlAttribute] public string LastName { get; set; }
        [XmlAttribute] public string Categories { get; set; }
        [XmlAttribute] public string Email1Address { get; set; }
        [XmlAttribute] public string Email2Address { get; set; }
        [XmlAttribute] public string Email3Address { get; set; }
        [XmlAttribute] public string BusinessTelephoneNumber { get; set; }
        [XmlAttribute] public string Business2TelephoneNumber { get; set; }
        [XmlAttribute] public string BusinessFaxNumber { get; set; }
        [XmlAttribute] public string HomeTelephoneNumber { get; set; }
        [XmlAttribute] public string Home2TelephoneNumber { get; set; }
        [XmlAttribute] public string HomeFaxNumber { get; set; }
        [XmlAttribute] public string MobileTelephoneNumber { get; set; }
        [XmlAttribute] public string IMAddress { get; set; }
        [XmlAttribute] public string HomeAddress { get; set; }
        [XmlAttribute] public string BusinessAddress { get; set; }
        [XmlAttribute] public string OtherAddress { get; set; }

        public void Save()
        {
            if (EntryID == null)
            {
                EntryID = Guid.NewGuid().ToString("N");
                Store.ContactList.Add(this);
            }
            LastModificationTime = DateTime.Now;
            Store.Save();
        }
    }

    /// <summary>
    /// The file behind the stand-in: categories first, then contact items.
    /// </summary>
    [XmlRoot("outlook")]
    public class OutlookStore
    {
        private const string File = "outlook.xml";

        [XmlElement("Category")] public List<Category> CategoryList { get; } = new List<Category>();
        [XmlElement("ContactItem")] public List<ContactItem> ContactList { get; } = new List<ContactItem>();

        internal static OutlookStore Open()
        {
            OutlookStore store = XmlStore.Load<OutlookStore>(File) ?? new OutlookStore();
            store.ContactList.ForEach(item => item.Store = store);
            return store;
        }

        internal void Save()
        {
            XmlStore.Save(File, this);
        }
    }
}
