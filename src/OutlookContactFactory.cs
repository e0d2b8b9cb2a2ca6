/*
 * Turns Google contacts into Outlook contact items, or merges Google data into an existing item.
 * Names come from splitting the Google title with Tools.ParseName, and categories are rebuilt from
 * the contact's group memberships. E-mails, phone numbers, postal addresses and the IM address are
 * copied into the item's fixed fields only where a field is still empty, so existing Outlook
 * values other than categories are kept and surplus Google values are dropped. The Outlook broker
 * supplies the application that creates items and the Google broker resolves group links, so both
 * must be initialized in the shared BrokerBank.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Google.GData.Extensions;
using Google.Contacts;
using Google.GData.Contacts;

namespace HamsterSyncDll
{
    public class OutlookContactFactory
    {
        private BrokerBank _brokerBank;

        public OutlookContactFactory(BrokerBank brokerBank)
        {
            _brokerBank = brokerBank;
        }

        /// <summary>
        /// Creates the item through the Outlook application held by the Outlook broker. No Save
        /// call is made here, so storing the item is up to the caller.
        /// </summary>
        public ContactItem CreateContactFromGoogle(Contact gContact)
        {
            ContactItem oContact = (ContactItem)_brokerBank.OuBroker.App.CreateItem(OlItemType.olContactItem);
            string FirstName = string.Empty;
            string MiddleName = string.Empty;
            string LastName = string.Empty;

            Tools.ParseName(gContact.Title, ref FirstName, ref MiddleName, ref LastName);

            oContact.FirstName = FirstName;
            oContact.MiddleName = MiddleName;
            oContact.LastName = LastName;

            UpdateContactFromGoogle(oContact, gContact);

            return oContact;
        }

        public void UpdateContactFromGoogle(ContactItem oContact, Contact gContact)
        {
            string categories = string.Empty;
            // Each membership costs one server request through GetGroupByHRef. Categories is
            // rebuilt and overwritten rather than merged, so existing categories without a
            // matching Google group are replaced.
            for (int i = 0; i < gContact.ContactEntry.GroupMembership.Count; i++)
            {
                Group g = _brokerBank.GoBroker.GetGroupByHRef(gContact.ContactEntry.GroupMembership[i].HRef);
                string groupName = g.Title;

                // Titles that start with "System Group:" are left out. Commas become spaces
                // because Outlook categories are comma-separated and the Google-side
                // UpdateContactFromOutlook splits on commas. For example, groups "Friends",
                // "System Group: My Contacts" and "A,B" yield "Friends, A B".
                if (groupName.IndexOf("System Group:") != 0)
                {
                    groupName = groupName.Replace(',', ' ');
                    _brokerBank.OuBroker.GetCategoryByName(groupName);

                    if (categories.Length > 0)
                    {
                        categories += ", ";
                    }
                    categories += groupName;
                }
            }
            oContact.Categories = categories;

            UpdateEmailsFromGoogle(oContact, gContact);
            UpdateTelephoneNumbersFromGoogle(oContact, gContact);
            UpdateAddressesFromGoogle(oContact, gContact);
            UpdateIMFromGoogle(oContact, gContact);
        }

        private void UpdateEmailsFromGoogle(ContactItem oContact, Contact gContact)
        {
            // Puts each Google address that is not already in a slot into the first free slot
            // among Email1 to Email3. For example, with Email1 holding a and Google addresses a,
            // b, c, d: b goes to Email2, c to Email3, and the loop stops before d.
            foreach (EMail email in gContact.Emails)
            {
                if (!Tools.IsEmpty(oContact.Email1Address) &&
                    !Tools.IsEmpty(oContact.Email2Address) &&
                    !Tools.IsEmpty(oContact.Email3Address))
                {
                    break;
                }

                if (oContact.Email1Address != email.Address &&
                    oContact.Email2Address != email.Address &&
                    oContact.Email3Address != email.Address)
                {
                    if (Tools.IsEmpty(oContact.Email1Address))
                    {
                        oContact.Email1Address = email.Address;
                    }
                    else if (Tools.IsEmpty(oContact.Email2Address))
                    {
                        oContact.Email2Address = email.Address;
                    }
                    else if (Tools.IsEmpty(oContact.Email3Address))
                    {
                        oContact.Email3Address = email.Address;
                    }
                }
            }
        }

        private void UpdateTelephoneNumbersFromGoogle(ContactItem oContact, Contact gContact)
        {
            foreach (PhoneNumber telephonenumber in gContact.Phonenumbers)
            {
                // Stops once every slot holds a number; empty-string slots count as free.
                if (!Tools.IsEmpty(oContact.HomeTelephoneNumber) &&
                    !Tools.IsEmpty(oContact.Home2TelephoneNumber) &&
                    !Tools.IsEmpty(oContact.BusinessTelephoneNumber) &&
                    !Tools.IsEmpty(oContact.Business2TelephoneNumber) &&
                    !Tools.IsEmpty(oContact.MobileTelephoneNumber))
                {
                    break;
                }

                // The duplicate check covers only the five voice slots, so a number already in a
                // fax field can still be copied into one of them.
                if (oContact.HomeTelephoneNumber != telephonenumber.Value &&
                    oContact.Home2TelephoneNumber != telephonenumber.Value &&
                    oContact.BusinessTelephoneNumber != telephonenumber.Value &&
                    oContact.Business2TelephoneNumber != telephonenumber.Value &&
                    oContact.MobileTelephoneNumber != telephonenumber.Value)
                {

                    // Only home, work and mobile relations are placed; fax and other relations are
                    // skipped. A third home or work number finds both slots full and is dropped,
                    // and the loop goes on with the next number.
                    if (telephonenumber.Rel == ContactsRelationships.IsHome)
                    {
                        if (Tools.IsEmpty(oContact.HomeTelephoneNumber))
                        {
                            oContact.HomeTelephoneNumber = telephonenumber.Value;
                        }
                        else if (Tools.IsEmpty(oContact.Home2TelephoneNumber))
                        {
                            oContact.Home2TelephoneNumber = telephonenumber.Value;
                        }
                    }

                    if (telephonenumber.Rel == ContactsRelationships.IsWork)
                    {
                        if (Tools.IsEmpty(oContact.BusinessTelephoneNumber))
                        {
                            oContact.BusinessTelephoneNumber = telephonenumber.Value;
                        }
                        else if (Tools.IsEmpty(oContact.Business2TelephoneNumber))
                        {
                            oContact.Business2TelephoneNumber = telephonenumber.Value;
                        }
                    }

                    if (telephonenumber.Rel == ContactsRelationships.IsMobile)
                    {
                        if (Tools.IsEmpty(oContact.MobileTelephoneNumber))
                        {
                            oContact.MobileTelephoneNumber = telephonenumber.Value;
                        }
                    }
                }
            }
        }

        private void UpdateAddressesFromGoogle(ContactItem oContact, Contact gContact)
        {
            foreach (PostalAddress address in gContact.PostalAddresses)
            {
                if (!Tools.IsEmpty(oContact.HomeAddress) &&
                    !Tools.IsEmpty(oContact.BusinessAddress) &&
                    !Tools.IsEmpty(oContact.OtherAddress))
                {
                    break;
                }

                // Each relation fills at most its one slot, and only when that slot is empty, so
                // the first address of each relation wins. There is no duplicate check, and
                // addresses with other relations are ignored.
                if (address.Rel == ContactsRelationships.IsHome)
                {
                    if (Tools.IsEmpty(oContact.HomeAddress))
                    {
                        oContact.HomeAddress = address.Value;
                    }
                }

                if (address.Rel == ContactsRelationships.IsWork)
                {
                    if (Tools.IsEmpty(oContact.BusinessAddress))
                    {
                        oContact.BusinessAddress = address.Value;
                    }
                }

                if (address.Rel == ContactsRelationships.IsOther)
                {
                    if (Tools.IsEmpty(oContact.OtherAddress))
                    {
                        oContact.OtherAddress = address.Value;
                    }
                }
            }
        }

        private void UpdateIMFromGoogle(ContactItem oContact, Contact gContact)
        {
            // Only the first Google IM is copied, and only when the Outlook IM field is empty;
            // otherwise no pass through the loop assigns anything.
            foreach (IMAddress imAddress in gContact.IMs)
            {
                if (Tools.IsEmpty(oContact.IMAddress))
                {
                    oContact.IMAddress = imAddress.Address;
                    break;
                }
            }
        }
    }
}
