/*
 * Builds and updates local address-book contacts from Google contacts, reaching both sides through
 * the shared BrokerBank. CreateContactFromGoogle makes and saves a new local contact named from
 * the Google title, then passes it to UpdateContactFromGoogle. The update adds the contact to
 * matching local groups and then fills mail, phone and address fields. Only local fields that are
 * empty are filled, so existing local values always win. Groups are saved here when they change,
 * but the field-update methods set values without calling Save on the contact.
 */
using Google.Contacts;
using NKTWABLib;
using Google.GData.Extensions;

namespace HamsterSyncDll
{
    public partial class WabContactFactory
    {
        private BrokerBank _brokerBank;

        public WabContactFactory(BrokerBank brokerBank)
        {
            _brokerBank = brokerBank;
        }
        public NKTWABLib.Contact CreateContactFromGoogle(Google.Contacts.Contact gContact)
        {
            // The local contact is created through WaBroker before any field is set.
            NKTWABLib.Contact wContact = _brokerBank.WaBroker.CreateNewContact();

            // A contact without a title gets no name parts, but it is still saved and updated.
            if (gContact.Title != null)
            {
                string fullName = gContact.Title;
                string firstName = string.Empty, middleName = string.Empty, lastName = string.Empty;
                // All three parts start as empty strings because ParseName fills them through ref
                // parameters.
                Tools.ParseName(fullName, ref firstName, ref middleName, ref lastName);
                wContact.FirstName = firstName;
                wContact.MiddleName = middleName;
                wContact.LastName = lastName;
            }
            // The save happens before UpdateContactFromGoogle adds the contact to groups, which
            // find and add members by EntryID.
            wContact.Save();
            UpdateContactFromGoogle(wContact, gContact);
            return wContact;
        }
        /// <summary>
        /// Makes the contact a member of a local group named after each online group, then fills
        /// the empty mail, phone and address fields.
        /// </summary>
        public void UpdateContactFromGoogle(NKTWABLib.Contact wContact, Google.Contacts.Contact gContact)
        {
            // Each membership HRef is resolved through GoBroker to a Google group, and that
            // group's title is used as the local group name.
            for (int i = 0; i < gContact.ContactEntry.GroupMembership.Count; i++)
            {
                string groupName = _brokerBank.GoBroker.GetGroupByHRef(gContact.ContactEntry.GroupMembership[i].HRef).Title;

                // Built-in online groups never become local groups.
                if (groupName.IndexOf("System Group:") == 0)
                    continue;

                NKTWABLib.Group wGroup = _brokerBank.WaBroker.GetGroupByName(groupName);
                bool found = false;
                // Checking EntryID before adding means repeated updates do not add the contact
                // twice. The group's Contacts collection is read from index 1, hence j + 1: with
                // Count 3, items 1, 2 and 3 are checked.
                for (int j = 0; j < wGroup.Contacts.Count; j++)
                {
                    if (wGroup.Contacts[j + 1].EntryID == wContact.EntryID)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // The group is saved only when the contact was actually added.
                    wGroup.AddContact(wContact);
                    wGroup.Save();
                }
            }

            UpdateEmailsFromGoogle(wContact, gContact);
            UpdateTelephoneNumbersFromGoogle(wContact, gContact);
            UpdateAddressesFromGoogle(wContact, gContact);
        }
        private void UpdateEmailsFromGoogle(NKTWABLib.Contact wContact, Google.Contacts.Contact gContact)
        {
            // *** EMAILS ***
            foreach (Google.GData.Extensions.EMail email in gContact.Emails)
            {
                // The loop stops once all three slots hold values. Example: Google addresses a, b,
                // c with local Email1 = b. Then a goes to Email2, b is skipped as already present,
                // and c goes to Email3.
                if (!Tools.IsEmpty(wContact.Email1Address) &&
                    !Tools.IsEmpty(wContact.Email2Address) &&
                    !Tools.IsEmpty(wContact.Email3Address)) break;

                if (wContact.Email1Address == email.Address || wContact.Email2Address == email.Address || wContact.Email3Address == email.Address) continue;

                if (Tools.IsEmpty(wContact.Email1Address)) wContact.Email1Address = email.Address;
                else if (Tools.IsEmpty(wContact.Email2Address)) wContact.Email2Address = email.Address;
                else if (Tools.IsEmpty(wContact.Email3Address)) wContact.Email3Address = email.Address;
            }
        }
        /// <summary>
        /// Returns early when all five local numbers are set. Otherwise each Google number fills
        /// the empty field that matches its Rel, so the first number of each kind wins and later
        /// ones are ignored.
        /// </summary>
        private void UpdateTelephoneNumbersFromGoogle(NKTWABLib.Contact wContact, Google.Contacts.Contact gContact)
        {
            // *** PHONE NUMBERS ***
            if (!Tools.IsEmpty(wContact.HomeTelephoneNumber) &&
                !Tools.IsEmpty(wContact.BusinessTelephoneNumber) &&
                !Tools.IsEmpty(wContact.MobileTelephoneNumber) &&
                !Tools.IsEmpty(wContact.BusinessFaxNumber) &&
                !Tools.IsEmpty(wContact.HomeFaxNumber))
                return;
            foreach (Google.GData.Extensions.PhoneNumber num in gContact.Phonenumbers)
            {
                if (num.Rel == ContactsRelationships.IsHome && Tools.IsEmpty(wContact.HomeTelephoneNumber))
                    wContact.HomeTelephoneNumber = num.Value;
                if (num.Rel == ContactsRelationships.IsWork && Tools.IsEmpty(wContact.BusinessTelephoneNumber))
                    wContact.BusinessTelephoneNumber = num.Value;
                if (num.Rel == ContactsRelationships.IsMobile && Tools.IsEmpty(wContact.MobileTelephoneNumber))
                    wContact.MobileTelephoneNumber = num.Value;

                if (num.Rel == ContactsRelationships.IsHomeFax && Tools.IsEmpty(wContact.HomeFaxNumber))
                    wContact.HomeFaxNumber = num.Value;
                if (num.Rel == ContactsRelationships.IsWorkFax && Tools.IsEmpty(wContact.BusinessFaxNumber))
                    wContact.BusinessFaxNumber = num.Value;
                if (num.Rel == ContactsRelationships.IsMobile && Tools.IsEmpty(wContact.MobileTelephoneNumber))
                    wContact.MobileTelephoneNumber = num.Value;
            }
        }
        private void UpdateAddressesFromGoogle(NKTWABLib.Contact wContact, Google.Contacts.Contact gContact)
        {
            // *** ADDRESSES ***
            bool updateWorkAddr = false;
            // Emptiness here is an exact comparison with string.Empty rather than Tools.IsEmpty,
            // so a null city does not count as empty and leaves that address untouched.
            if (wContact.BusinessAddressCity == string.Empty)
                updateWorkAddr = true;
            bool updateHomeAddr = false;
            if (wContact.HomeAddressCity == string.Empty)
                updateHomeAddr = true;

            // If both cities are already set, no address is changed.
            if (!updateWorkAddr && !updateHomeAddr)
                return;
            // The whole Google address value goes into the street field only. Because the flags
            // stay set, a later address of the same kind overwrites an earlier one, so the last
            // one wins.
            foreach (Google.GData.Extensions.PostalAddress addr in gContact.PostalAddresses)
            {
                if (addr.Rel == ContactsRelationships.IsHome)
                {
                    if (updateHomeAddr)
                    {
                        wContact.HomeAddressStreet = addr.Value;
                    }
                }
                if (addr.Rel == ContactsRelationships.IsWork)
                {
                    if (updateWorkAddr)
                    {
                        wContact.BusinessAddressStreet = addr.Value;
                    }
                }
            }
        }
    }
}
