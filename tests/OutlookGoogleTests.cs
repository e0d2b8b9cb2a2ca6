/*
 * Checks synchronization between Outlook and the online account end to end. Each test writes
 * outlook.xml and the account file through the StoreTest helpers and runs SyncOutlookGoogle in one
 * SyncMode on a signed-in Synchronizer. It then reads both sides back and checks the fields, the
 * groups and categories, the timestamps and the returned flag. Both seeded sides use the Early
 * timestamp unless a test says otherwise, so Late marks the side that changed more recently.
 */
using System;
using System.Linq;
using Google.Contacts;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace HamsterSyncDll.Tests
{
    public class OutlookGoogleTests : StoreTest
    {
        /// <summary>
        /// Bob is only in Outlook, Ann only online; more contacts can be added to each side.
        /// </summary>
        private void WriteOneOnEachSide(string outlook = "", string online = "")
        {
            // Bob fills every Outlook slot the sync reads: three emails, work and home phones and
            // faxes, mobile, IM, two addresses and two categories. The expectations below
            // therefore show where each slot lands online.
            Write("outlook.xml", "<outlook><ContactItem EntryID='bob' FirstName='Bob' LastName='Stone' Categories='Friends, Family'"
                + " Email1Address='b1@x.org' Email2Address='b2@x.org' Email3Address='b3@x.org' BusinessTelephoneNumber='w1'"
                + " BusinessFaxNumber='wf' HomeTelephoneNumber='h1' HomeFaxNumber='hf' MobileTelephoneNumber='m1' IMAddress='bob@im'"
                + " HomeAddress='1 Home St' BusinessAddress='2 Work St' LastModificationTime='" + Early + "'/>" + outlook + "</outlook>");
            // Ann belongs to Family and also to a group titled "System Group: My Contacts", which
            // the GoogleToLocal test expects never to become an Outlook category. Rels here use
            // the short '#home' form.
            WriteAccount("<Group Id='urn:g:family' Title='Family'/><Group Id='urn:g:system' Title='System Group: My Contacts'/>"
                + "<Contact Id='urn:c:ann' Title='Ann Marie Lee' Updated='" + Early + "'>"
                + "<GroupMembership HRef='urn:g:family'/><GroupMembership HRef='urn:g:system'/>"
                + "<EMail Address='a1@x.org' Rel='#home'/><EMail Address='a2@x.org' Rel='#work'/>"
                + "<PhoneNumber Value='ah' Rel='#home'/><PhoneNumber Value='aw' Rel='#work'/><PhoneNumber Value='am' Rel='#mobile'/>"
                + "<PostalAddress Value='5 Home Rd' Rel='#home'/><PostalAddress Value='6 Work Rd' Rel='#work'/></Contact>" + online);
        }

        private static ContactItem OutlookContact(string fullName)
        {
            // Matches on the name Tools.SetName joins from the three name parts, which is the same
            // form as an online Title. For example, first Ann, middle Marie and last Lee match
            // "Ann Marie Lee".
            return Single<ContactItem>(new OutlookBroker().Contacts, c => Tools.SetName(c.FirstName, c.MiddleName, c.LastName), fullName);
        }

        [Fact]
        public void SignInLoadsTheAccountAndRefusesAWrongPassword()
        {
            WriteOneOnEachSide();
            BrokerBank bank = new BrokerBank();

            // A wrong password has to come back as false rather than as the
            // UnauthorizedAccessException the account check throws.
            Assert.True(bank.InitializeGoogleBroker(User, Password));
            Assert.Equal("Ann Marie Lee", Assert.Single(bank.GoBroker.Contacts.Cast<Contact>()).Title);
            // Both of the account's groups load, the system group included; leaving it out only
            // happens later, during the sync.
            Assert.Equal(2, bank.GoBroker.Groups.Count);
            Assert.False(new BrokerBank().InitializeGoogleBroker(User, "wrong"));
        }

        [Fact]
        public void TwoWayCreatesTheContactsEachSideLacks()
        {
            WriteOneOnEachSide();

            Assert.True(SignIn().SyncOutlookGoogle(SyncMode.TwoWay));

            Contact bob = OnlineContact("Bob Stone");
            // All three Outlook emails arrive with the home rel, whatever slot they came from.
            Assert.Equal("b1@x.org home; b2@x.org home; b3@x.org home", Emails(bob));
            // Each Outlook phone slot maps to its own rel, in the order work, work fax, home, home
            // fax, mobile.
            Assert.Equal("w1 work; wf work_fax; h1 home; hf home_fax; m1 mobile", Phones(bob));
            Assert.Equal("bob@im", Assert.Single(bob.IMs).Address);
            Assert.Equal("1 Home St home; 2 Work St work", Addresses(bob));
            // The categories "Friends, Family" become memberships in two groups. Family already
            // existed online, and the next line checks that it was reused rather than created a
            // second time.
            Assert.Equal("Family, Friends", GroupTitles(bob));
            Assert.Single(Online().Groups.Cast<Group>(), g => g.Title == "Family");

            ContactItem ann = OutlookContact("Ann Marie Lee");
            // The title "Ann Marie Lee" splits into its three name parts. Emails fill the slots in
            // list order whatever their rel, phones go by rel, and only the Family category comes
            // across.
            Assert.Equal(new[] { "Ann", "Marie", "Lee", "a1@x.org", "a2@x.org", "ah", "aw", "am", "5 Home Rd", "6 Work Rd", "Family" },
                new[] { ann.FirstName, ann.MiddleName, ann.LastName, ann.Email1Address, ann.Email2Address, ann.HomeTelephoneNumber,
                    ann.BusinessTelephoneNumber, ann.MobileTelephoneNumber, ann.HomeAddress, ann.BusinessAddress, ann.Categories });
        }

        [Fact]
        public void TwoWayFillsWhatEachSideLacksAndLeavesUnchangedPairsAlone()
        {
            // Cleo's sides differ in time (online Late, Outlook Early) and in content, so they
            // merge both ways. Dan's sides both carry Early and must stay untouched, timestamps
            // included.
            WriteAccount("<Group Id='urn:g:friends' Title='Friends'/>"
                + "<Contact Id='urn:c:cleo' Title='Cleo Park' Updated='" + Late + "'><GroupMembership HRef='urn:g:friends'/>"
                + "<EMail Address='c2@x.org' Rel='#home'/><PhoneNumber Value='h1' Rel='#home'/><PostalAddress Value='9 Elm St' Rel='#home'/></Contact>"
                + "<Contact Id='urn:c:dan' Title='Dan Roe' Updated='" + Early + "'><EMail Address='d2@x.org' Rel='#home'/></Contact>");
            Write("outlook.xml", "<outlook><ContactItem EntryID='cleo' FirstName='Cleo' LastName='Park' Categories='Friends'"
                + " Email1Address='c1@x.org' MobileTelephoneNumber='m1' LastModificationTime='" + Early + "'/>"
                + "<ContactItem EntryID='dan' FirstName='Dan' LastName='Roe' Email1Address='d1@x.org' LastModificationTime='" + Early + "'/></outlook>");

            Assert.True(SignIn().SyncOutlookGoogle(SyncMode.TwoWay));

            Contact cleo = OnlineContact("Cleo Park");
            // Online keeps its own c2 first and appends Outlook's c1 with the home rel. Outlook's
            // mobile is appended the same way, while the existing Friends membership is not
            // duplicated.
            Assert.Equal("c2@x.org home; c1@x.org home", Emails(cleo));
            Assert.Equal("h1 home; m1 mobile", Phones(cleo));
            Assert.Equal("Friends", GroupTitles(cleo));
            ContactItem oCleo = OutlookContact("Cleo Park");
            // Outlook keeps c1 in the first slot, c2 fills the next empty slot, and Email3 stays
            // null. The online home phone and address fill the empty home slots.
            Assert.Equal(new[] { "c1@x.org", "c2@x.org", null, "h1", "m1", "9 Elm St", "Friends" },
                new[] { oCleo.Email1Address, oCleo.Email2Address, oCleo.Email3Address, oCleo.HomeTelephoneNumber,
                    oCleo.MobileTelephoneNumber, oCleo.HomeAddress, oCleo.Categories });

            Contact dan = OnlineContact("Dan Roe");
            Assert.Equal("d2@x.org home", Emails(dan));
            // An unchanged Updated value shows that no write reached the account, because every
            // Insert or Update in the account file stamps DateTime.Now.
            Assert.Equal(DateTime.Parse(Early), dan.Updated);
            ContactItem oDan = OutlookContact("Dan Roe");
            Assert.Null(oDan.Email2Address);
            // LastModificationTime likewise proves that the Dan item was never saved, since
            // ContactItem.Save stamps the current time.
            Assert.Equal(DateTime.Parse(Early), oDan.LastModificationTime);
        }

        [Fact]
        public void LocalToGoogleRunsOnlyTheOutlookToOnlineDirection()
        {
            WriteOneOnEachSide();

            Assert.True(SignIn().SyncOutlookGoogle(SyncMode.LocalToGoogle));

            Assert.Equal("b1@x.org home; b2@x.org home; b3@x.org home", Emails(OnlineContact("Bob Stone")));
            // Ann is not copied into Outlook in this mode, so Bob stays the only item.
            Assert.Single(new OutlookBroker().Contacts);
        }

        [Fact]
        public void GoogleToLocalRunsOnlyTheOnlineToOutlookDirectionWithoutSystemGroups()
        {
            WriteOneOnEachSide();

            Assert.True(SignIn().SyncOutlookGoogle(SyncMode.GoogleToLocal));

            // Bob is not sent online in this mode.
            Assert.Single(Online().Contacts);
            Assert.Equal("Family", OutlookContact("Ann Marie Lee").Categories);
            // outlook.xml starts with no categories. Family is created by the sync, and the system
            // group is not.
            Assert.Equal(new[] { "Family" }, new OutlookBroker().App.Session.Categories.Cast<Category>().Select(c => c.Name));
        }

        [Fact]
        public void DuplicateNamesAreSkippedBothWaysAndReported()
        {
            // Two Outlook items share the name Eve Hart, and the online Eve is newer. Because the
            // name is ambiguous, Eve is skipped in both directions, while Bob and Ann still sync.
            string eve = " FirstName='Eve' LastName='Hart' LastModificationTime='" + Early + "'/>";
            WriteOneOnEachSide("<ContactItem EntryID='eve1' Email1Address='e1@x.org'" + eve + "<ContactItem EntryID='eve2'" + eve,
                "<Contact Id='urn:c:eve' Title='Eve Hart' Updated='" + Late + "'><EMail Address='e3@x.org' Rel='#home'/></Contact>");

            // False is the result that Program reports as "names were skipped as duplicates".
            Assert.False(SignIn().SyncOutlookGoogle(SyncMode.TwoWay));

            Assert.Equal("e3@x.org home", Emails(OnlineContact("Eve Hart")));
            // Both Outlook Eves keep their original emails, and the online e3 is not written into
            // either of them.
            Assert.Equal(new[] { "e1@x.org", null }, new OutlookBroker().Contacts.Cast<ContactItem>()
                .Where(c => c.FirstName == "Eve").Select(c => c.Email1Address));
            OnlineContact("Bob Stone");
            OutlookContact("Ann Marie Lee");
            AssertEveReported();
        }

        [Fact]
        public void DeletedContactIsGoneFromTheAccount()
        {
            WriteOneOnEachSide();
            GoogleBroker online = Online();

            // DeleteConact removes the first contact. The check runs through a second Online()
            // call rather than the broker that did the delete.
            online.DeleteConact((Contact)online.Contacts[0]);

            Assert.Empty(Online().Contacts);
        }
    }
}
