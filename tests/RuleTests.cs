/*
 * Checks the rules the sync jobs build on by calling Tools and the three contact factories
 * directly with contacts built in memory. Only the WAB address test goes through wab.xml and a
 * BrokerBank. Each slot-filling test feeds more values than the target has slots, along with
 * duplicates, to show which values win and which are dropped.
 */
using Google.Contacts;
using Google.GData.Extensions;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using WabContact = NKTWABLib.Contact;

namespace HamsterSyncDll.Tests
{
    /// <summary>
    /// The rules the sync jobs rest on: names, the slots each side fills and the "nothing added" result.
    /// </summary>
    public class RuleTests : StoreTest
    {
        /// <summary>
        /// Joins the three parts with '|' so that an empty part is visible. For example, "Ann||Lee"
        /// means the middle part is empty.
        /// </summary>
        private static string Parse(string name)
        {
            string first = string.Empty, middle = string.Empty, last = string.Empty;
            Tools.ParseName(name, ref first, ref middle, ref last);
            return first + "|" + middle + "|" + last;
        }

        /// <summary>
        /// Sorts each value into the list for its type and keeps the given order, because the
        /// factories fill slots in list order. Values of any other type are ignored.
        /// </summary>
        private static Contact ContactWith(params object[] values)
        {
            Contact contact = new Contact();
            foreach (object value in values)
            {
                if (value is EMail email) contact.Emails.Add(email);
                if (value is PhoneNumber number) contact.Phonenumbers.Add(number);
                if (value is PostalAddress address) contact.PostalAddresses.Add(address);
                if (value is IMAddress im) contact.IMs.Add(im);
            }
            return contact;
        }

        private static PhoneNumber Phone(string value, string rel)
        {
            return new PhoneNumber(value) { Rel = rel };
        }

        private static PostalAddress Address(string value, string rel)
        {
            return new PostalAddress(value) { Rel = rel };
        }

        [Fact]
        public void NamesSplitOnSingleSpacesAndJoinTheirNonEmptyParts()
        {
            // A single word becomes the last name. With four words, the first and last words take
            // their places and the inner words join into the middle name. Extra spaces are
            // dropped, and "" gives three empty parts.
            Assert.Equal("||Lee", Parse("Lee"));
            Assert.Equal("Ann||Lee", Parse("Ann Lee"));
            Assert.Equal("Ann|Marie Lee|Smith", Parse("Ann Marie Lee Smith"));
            Assert.Equal("Ann||Lee", Parse(" Ann  Lee "));
            Assert.Equal("||", Parse(""));

            // SetName trims each part, skips parts that are null or empty, and joins the rest with
            // single spaces. If every part is empty the result is "".
            Assert.Equal("Ann Marie Lee", Tools.SetName(" Ann ", "Marie", "Lee "));
            Assert.Equal("Ann Lee", Tools.SetName("Ann", null, "Lee"));
            Assert.Equal("Lee", Tools.SetName("", null, "Lee"));
            Assert.Equal(string.Empty, Tools.SetName(null, string.Empty, null));
        }

        [Fact]
        public void OutlookFillsThreeEmailsTwoHomeAndTwoWorkPhonesOneAddressPerKindAndOneIM()
        {
            // The phone slots hold "" rather than null, so they must count as empty. The mobile
            // slot already holds h1, so the online home phone h1 is treated as present and the
            // online mobile m2 finds the slot taken.
            ContactItem item = new ContactItem { HomeTelephoneNumber = "", Home2TelephoneNumber = "", BusinessTelephoneNumber = "",
                Business2TelephoneNumber = "", MobileTelephoneNumber = "h1" };
            Contact online = ContactWith(new EMail("1@x.org"), new EMail("2@x.org"), new EMail("1@x.org"), new EMail("3@x.org"),
                new EMail("4@x.org"), Phone("h1", ContactsRelationships.IsHome), Phone("h2", ContactsRelationships.IsHome),
                Phone("h3", ContactsRelationships.IsHome), Phone("h4", ContactsRelationships.IsHome), Phone("w1", ContactsRelationships.IsWork),
                Phone("w2", ContactsRelationships.IsWork), Phone("w3", ContactsRelationships.IsWork), Phone("m2", ContactsRelationships.IsMobile),
                Phone("f1", ContactsRelationships.IsHomeFax), Address("A1", ContactsRelationships.IsHome), Address("A2", ContactsRelationships.IsHome),
                Address("B1", ContactsRelationships.IsWork), Address("C1", ContactsRelationships.IsOther), new IMAddress("i1"), new IMAddress("i2"));

            new OutlookContactFactory(new BrokerBank()).UpdateContactFromGoogle(item, online);

            Assert.Equal(new[] { "1@x.org", "2@x.org", "3@x.org", "h2", "h3", "w1", "w2", "h1", null, "A1", "B1", "C1", "i1" },
                new[] { item.Email1Address, item.Email2Address, item.Email3Address, item.HomeTelephoneNumber, item.Home2TelephoneNumber,
                    item.BusinessTelephoneNumber, item.Business2TelephoneNumber, item.MobileTelephoneNumber, item.HomeFaxNumber,
                    item.HomeAddress, item.BusinessAddress, item.OtherAddress, item.IMAddress });
        }

        [Fact]
        public void OnlineContactReportsAChangeOnlyWhenSomethingIsAdded()
        {
            GoogleContactFactory factory = new GoogleContactFactory(new BrokerBank());
            ContactItem item = new ContactItem { Email1Address = "1@x.org", HomeTelephoneNumber = "h1", IMAddress = "i1", HomeAddress = "1 Main St\r\nOslo" };
            Contact online = new Contact();

            // The first call adds an email, a phone, an IM and an address, so it reports a change.
            Assert.True(factory.UpdateContactFromOutlook(online, item));
            item.HomeAddress = "1 Main St\nOslo";
            // The same address with a \n line break instead of \r\n counts as already present:
            // nothing is added and false is returned.
            Assert.False(factory.UpdateContactFromOutlook(online, item));
            Assert.Single(online.PostalAddresses);
            item.Email2Address = "2@x.org";
            // Only a newly added value, here the second email, makes the result true again.
            Assert.True(factory.UpdateContactFromOutlook(online, item));
        }

        [Fact]
        public void WabAddressPartsJoinWithoutBlankParts()
        {
            // The home address has a blank street, a city and a country. The business address
            // holds only blank parts, so it must produce no online address at all.
            Write("wab.xml", "<wab><Folder Name=\"Main Identity's Contacts\"><Contact EntryID='w1' FirstName='Carl' HomeAddressStreet=' '"
                + " HomeAddressCity='Oslo' HomeAddressCountry='Norway' BusinessAddressStreet=' ' BusinessAddressPostalCode=' '/></Folder></wab>");
            BrokerBank bank = new BrokerBank();
            bank.InitializeWabBroker();

            Contact online = new GoogleContactFactory(bank).CreateContactFromWab((WabContact)bank.WaBroker.Contacts[0]);

            // Blank parts are skipped and the rest are joined with ", ", which gives "Oslo,
            // Norway" with the home rel.
            Assert.Equal("Oslo, Norway home", Addresses(online));
        }

        [Fact]
        public void WabFillsThreeEmailsOneNumberPerKindAndAddressesOnlyWhereTheCityIsEmpty()
        {
            // Email2 is already filled and the home address already has a city, which is the
            // condition that blocks writing A1 into the home address.
            WabContact contact = new WabContact { Email2Address = "2@x.org", HomeAddressCity = "Oslo" };
            Contact online = ContactWith(new EMail("1@x.org"), new EMail("2@x.org"), new EMail("3@x.org"), new EMail("4@x.org"),
                Phone("h1", ContactsRelationships.IsHome), Phone("h2", ContactsRelationships.IsHome), Phone("m1", ContactsRelationships.IsMobile),
                Phone("m2", ContactsRelationships.IsMobile), Address("A1", ContactsRelationships.IsHome), Address("B1", ContactsRelationships.IsWork));

            new WabContactFactory(new BrokerBank()).UpdateContactFromGoogle(contact, online);

            Assert.Equal(new[] { "1@x.org", "2@x.org", "3@x.org", "h1", "m1", "", "B1" },
                new[] { contact.Email1Address, contact.Email2Address, contact.Email3Address, contact.HomeTelephoneNumber,
                    contact.MobileTelephoneNumber, contact.HomeAddressStreet, contact.BusinessAddressStreet });
        }
    }
}
