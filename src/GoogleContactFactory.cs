/*
 * Turns Outlook contact items and WAB contacts into Google contacts, or merges their data into an
 * existing Google contact. Each Update method only adds what is missing: group memberships,
 * e-mails, phone numbers, IM and postal addresses already on the Google contact are compared by
 * value and left alone, and nothing is removed. The Update methods return true when at least one
 * item was added, which tells the caller whether the contact changed. Group titles are resolved
 * through the Google broker, which creates groups it does not know. WAB group lists come from the
 * WAB broker, so both brokers must be initialized in the shared BrokerBank first.
 */
using System;
using Google.Contacts;
using Google.GData.Contacts;
using Google.GData.Extensions;
using Microsoft.Office.Interop.Outlook;
using System.Collections;

namespace HamsterSyncDll
{
    public class GoogleContactFactory
    {
        private BrokerBank _brokerBank;

        public GoogleContactFactory(BrokerBank brokerBank)
        {
            _brokerBank = brokerBank;
        }

        /// <summary>
        /// Builds the contact in memory only and leaves inserting it to the caller, although
        /// resolving categories may already create groups on the server.
        /// </summary>
        public Contact CreateContactFromOutlook(ContactItem oContact)
        {
            Contact gContact = new Contact();

            gContact.Title = Tools.SetName(oContact.FirstName, oContact.MiddleName, oContact.LastName);

            UpdateContactFromOutlook(gContact, oContact);
            return gContact;
        }

        public bool UpdateContactFromOutlook(Contact gContact, ContactItem oContact)
        {
            bool result = false;
            
            // A null Categories string adds no memberships. Otherwise the string is split on
            // commas and each entry is trimmed, so "Family, Work" looks up "Family" and "Work". An
            // empty entry, as from a trailing comma, is looked up as well.
            if (oContact.Categories != null)
            {
                string[] categories = oContact.Categories.Split(',');

                foreach (string category in categories)
                {
                    string categoryName = category.Trim();
                    Group g = _brokerBank.GoBroker.GetGroupByTitle(categoryName);
                    bool found = false;
                    for (int i = 0; i < gContact.GroupMembership.Count; i++)
                    {
                        GroupMembership gm = gContact.GroupMembership[i];
                        // A membership is matched by comparing its HRef with the group entry's Id
                        // URI as a string, which is the same value written when a membership is
                        // added below.
                        if (gm.HRef == g.GroupEntry.Id.Uri.ToString())
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        GroupMembership gm = new GroupMembership();
                        gm.HRef = g.GroupEntry.Id.Uri.ToString();
                        gContact.GroupMembership.Add(gm);
                        result = true;
                    }
                }
            }

            // The non-short-circuit |= runs every helper even after result is already true, so all
            // fields are merged in one pass.
            result |= UpdateEmailsFromOutlook(gContact, oContact);
            result |= UpdateTelephonesFromOutlook(gContact, oContact);
            result |= UpdateIMsFromOutlook(gContact, oContact);
            result |= UpdateAddressesFromOutlook(gContact, oContact);
            
            return result;
        }

        private bool UpdateEmailsFromOutlook(Contact gContact, ContactItem oContact)
        {
            bool result = false;

            result |= AddEmailToContact(oContact.Email1Address, gContact);
            result |= AddEmailToContact(oContact.Email2Address, gContact);
            result |= AddEmailToContact(oContact.Email3Address, gContact);

            return result;
        }

        private bool UpdateTelephonesFromOutlook(Contact gContact, ContactItem oContact)
        {
            bool result = false;

            // Both business lines map to the work relation and both home lines to home, so the
            // Google side cannot tell a first line from a second. The duplicate check ignores the
            // relation, so a number already stored under another type is not added again.
            result |= AddTelephoneToContact(oContact.BusinessTelephoneNumber, ContactsRelationships.IsWork, gContact);
            result |= AddTelephoneToContact(oContact.Business2TelephoneNumber, ContactsRelationships.IsWork, gContact);
            result |= AddTelephoneToContact(oContact.BusinessFaxNumber, ContactsRelationships.IsWorkFax, gContact);
            result |= AddTelephoneToContact(oContact.HomeTelephoneNumber, ContactsRelationships.IsHome, gContact);
            result |= AddTelephoneToContact(oContact.Home2TelephoneNumber, ContactsRelationships.IsHome, gContact);
            result |= AddTelephoneToContact(oContact.HomeFaxNumber, ContactsRelationships.IsHomeFax, gContact);
            result |= AddTelephoneToContact(oContact.MobileTelephoneNumber, ContactsRelationships.IsMobile, gContact);

            return result;
        }

        private bool UpdateIMsFromOutlook(Contact gContact, ContactItem oContact)
        {
            // Only a null IMAddress is skipped. A new address is added under the other relation
            // unless an existing IM has the same address.
            if (oContact.IMAddress != null)
            {
                for (int i = 0; i < gContact.IMs.Count; i++)
                {
                    if (oContact.IMAddress == gContact.IMs[i].Address)
                    {
                        return false;
                    }
                }

                IMAddress im = new IMAddress(oContact.IMAddress);
                im.Rel = ContactsRelationships.IsOther;
                gContact.IMs.Add(im);
                return true;
            }
            return false;
        }

        private bool UpdateAddressesFromOutlook(Contact gContact, ContactItem oContact)
        {
            bool result = false;

            // Outlook holds each address as one string, which is passed on whole, and
            // AddAddressToContact decides whether it is a duplicate.
            result |= AddAddressToContact(oContact.HomeAddress, ContactsRelationships.IsHome, gContact);
            result |= AddAddressToContact(oContact.BusinessAddress, ContactsRelationships.IsWork, gContact);
            result |= AddAddressToContact(oContact.OtherAddress, ContactsRelationships.IsOther, gContact);

            return result;
        }

        /// <summary>
        /// Same as CreateContactFromOutlook, but for a WAB contact.
        /// </summary>
        public Contact CreateContactFromWab(NKTWABLib.Contact wContact)
        {
            Contact gContact = new Contact();

            gContact.Title = Tools.SetName(wContact.FirstName, wContact.MiddleName, wContact.LastName);
            UpdateContactFromWab(gContact, wContact);

            return gContact;
        }

        public bool UpdateContactFromWab(Contact gContact, NKTWABLib.Contact wContact)
        {
            bool result = false;

            // The WAB broker's ContactGroups value for this contact's EntryID is taken as an
            // ArrayList of NKTWABLib.Group. The loop then mirrors the Outlook category handling,
            // but it uses each group's Name without trimming.
            ArrayList categories = (ArrayList)_brokerBank.WaBroker.ContactGroups[wContact.EntryID];

            for (int i = 0; i < categories.Count; i++)
            {
                NKTWABLib.Group category = (NKTWABLib.Group)categories[i];

                string categoryName = category.Name;

                Group g = _brokerBank.GoBroker.GetGroupByTitle(categoryName);
                bool found = false;
                for (int j = 0; j < gContact.GroupMembership.Count; j++)
                {
                    GroupMembership gm = gContact.GroupMembership[j];
                    if (gm.HRef == g.GroupEntry.Id.Uri.ToString())
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    GroupMembership gm = new GroupMembership();
                    gm.HRef = g.GroupEntry.Id.Uri.ToString();
                    gContact.GroupMembership.Add(gm);
                    result = true;
                }
            }

            result |= UpdateEmailsFromWab(gContact, wContact);
            // WAB telephones have no second home or business line, and no IM address is taken from
            // WAB contacts.
            result |= UpdateTelephonesFromWab(gContact, wContact);
            result |= UpdateAddressesFromWab(gContact, wContact);

            return result;
        }

        private bool UpdateEmailsFromWab(Contact gContact, NKTWABLib.Contact wContact)
        {
            bool result = false;

            result |= AddEmailToContact(wContact.Email1Address, gContact);
            result |= AddEmailToContact(wContact.Email2Address, gContact);
            result |= AddEmailToContact(wContact.Email3Address, gContact);

            return result;
        }

        private bool UpdateTelephonesFromWab(Contact gContact, NKTWABLib.Contact wContact)
        {
            bool result = false;

            result |= AddTelephoneToContact(wContact.BusinessTelephoneNumber, ContactsRelationships.IsWork, gContact);
            result |= AddTelephoneToContact(wContact.BusinessFaxNumber, ContactsRelationships.IsWorkFax, gContact);
            result |= AddTelephoneToContact(wContact.HomeTelephoneNumber, ContactsRelationships.IsHome, gContact);
            result |= AddTelephoneToContact(wContact.HomeFaxNumber, ContactsRelationships.IsHomeFax, gContact);
            result |= AddTelephoneToContact(wContact.MobileTelephoneNumber, ContactsRelationships.IsMobile, gContact);

            return result;
        }

        private bool UpdateAddressesFromWab(Contact gContact, NKTWABLib.Contact wContact)
        {
            bool result = false;
            
            // Builds one comma-separated string per address, in the order street, city, state,
            // country, postal code. For example, parts "S", "", "T", "", "P" give "S, T, P". If
            // every part is blank the string stays empty and AddAddressToContact skips it.
            string homeAddress = string.Empty;
            bool comma = AddAddressPart(ref homeAddress, wContact.HomeAddressStreet, false);
            comma = AddAddressPart(ref homeAddress, wContact.HomeAddressCity, comma);
            comma = AddAddressPart(ref homeAddress, wContact.HomeAddressState, comma);
            comma = AddAddressPart(ref homeAddress, wContact.HomeAddressCountry, comma);
            comma = AddAddressPart(ref homeAddress, wContact.HomeAddressPostalCode, comma);

            string businessAddress = string.Empty;
            // Passing false resets the separator flag so the business string does not start with a
            // comma carried over from the home parts.
            comma = AddAddressPart(ref businessAddress, wContact.BusinessAddressStreet, false);
            comma = AddAddressPart(ref businessAddress, wContact.BusinessAddressCity, comma);
            comma = AddAddressPart(ref businessAddress, wContact.BusinessAddressState, comma);
            comma = AddAddressPart(ref businessAddress, wContact.BusinessAddressCountry, comma);
            comma = AddAddressPart(ref businessAddress, wContact.BusinessAddressPostalCode, comma);

            result |= AddAddressToContact(homeAddress, ContactsRelationships.IsHome, gContact);
            result |= AddAddressToContact(businessAddress, ContactsRelationships.IsWork, gContact);

            return result;
        }

        /// <summary>
        /// Returns whether the address holds any part yet, which tells the next part to prefix ", ".
        /// Leading and trailing spaces are trimmed first.
        /// </summary>
        private bool AddAddressPart(ref string address, string part, bool comma)
        {
            part = part.Trim();
            if (part != string.Empty)
            {
                if (comma)
                {
                    address += ", ";
                }
                address += part;

                return true;
            }
            // A blank part leaves both the string and the flag unchanged, so the next non-blank
            // part gets the separator only if something came before it.
            return comma;
        }

        private bool AddEmailToContact(string email, Contact gContact)
        {
            // Null and empty are skipped. The match against existing e-mails is exact and
            // case-sensitive, so "A@x" and "a@x" are both stored.
            if (email != null && email != string.Empty)
            {
                for (int i = 0; i < gContact.Emails.Count; i++)
                {
                    if (email == gContact.Emails[i].Address)
                    {
                        return false;
                    }
                }

                EMail e = new EMail(email);
                // Every added e-mail gets the home relation, whichever source slot it came from.
                e.Rel = ContactsRelationships.IsHome;
                gContact.Emails.Add(e);

                return true;
            }
            return false;
        }

        private bool AddTelephoneToContact(string phonenumber, string type, Contact gContact)
        {
            // The new number keeps the given relation, but an existing number with the same text
            // under any relation counts as a duplicate. Numbers that differ only in spacing or
            // punctuation are treated as different.
            if (phonenumber != string.Empty && phonenumber != null)
            {
                for (int i = 0; i < gContact.Phonenumbers.Count; i++)
                {
                    if (phonenumber == gContact.Phonenumbers[i].Value)
                    {
                        return false;
                    }
                }

                PhoneNumber p = new PhoneNumber(phonenumber);
                p.Rel = type;
                gContact.Phonenumbers.Add(p);

                return true;
            }
            return false;
        }

        private bool AddAddressToContact(string address, string type, Contact gContact)
        {
            if (address != null && address != string.Empty)
            {
                // Line breaks are stripped from both sides before comparing, so "A\r\nB" matches a
                // stored "A\nB", while the added text keeps its original breaks. The relation is
                // not compared.
                for (int i = 0; i < gContact.PostalAddresses.Count; i++)
                {
                    string a1 = address;
                    a1 = a1.Replace("\r", "");
                    a1 = a1.Replace("\n", "");

                    string a2 = gContact.PostalAddresses[i].Value;
                    a2 = a2.Replace("\r", "");
                    a2 = a2.Replace("\n", "");

                    if (a1 == a2)
                    {
                        return false;
                    }
                }

                PostalAddress a = new PostalAddress(address);
                a.Rel = type;
                gContact.PostalAddresses.Add(a);

                return true;
            }
            return false;
        }
    }
}
