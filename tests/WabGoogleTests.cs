/*
 * Tests syncing the WAB store with the Google account through Synchronizer.SyncWabGoogle. Each
 * test writes both stores as XML into the per-test folder, runs one sync, and reads both sides
 * back through new WabBroker and GoogleBroker instances. WriteWab places every contact beside an
 * "Other" folder holding Otto, and WriteOneOnEachSide adds a standard pair on top of that. The
 * assertions compare joined strings or arrays, so the order of fields and of repeated values is
 * checked as well.
 */
using System.Collections;
using System.Linq;
using Google.Contacts;
using Xunit;
using WabContact = NKTWABLib.Contact;

namespace HamsterSyncDll.Tests
{
    public class WabGoogleTests : StoreTest
    {
        private void WriteWab(string contactsAndGroups)
        {
            // Otto lives outside the identity folder; the test at 205 relies on WabBroker.Contacts
            // leaving that folder out.
            Write("wab.xml", "<wab><Folder Name='Other'><Contact EntryID='other' FirstName='Otto' LastName='Other'/></Folder>"
                + "<Folder Name=\"Main Identity's Contacts\">" + contactsAndGroups + "</Folder></wab>");
        }

        /// <summary>
        /// Carl is only in the WAB, Ann only online; more contacts can be added to each side.
        /// </summary>
        private void WriteOneOnEachSide(string wab = "", string online = "")
        {
            // Carl has two untyped emails, all five phone kinds, a three-part home address and a
            // business city and country, so every WAB field mapping is exercised.
            WriteWab("<Contact EntryID='carl' FirstName='Carl' LastName='Berg' Email1Address='c1@x.org' Email2Address='c2@x.org'"
                + " BusinessTelephoneNumber='w1' BusinessFaxNumber='wf' HomeTelephoneNumber='h1' HomeFaxNumber='hf' MobileTelephoneNumber='m1'"
                + " HomeAddressStreet='1 Main St' HomeAddressCity='Oslo' HomeAddressPostalCode='0150' BusinessAddressCity='Bergen'"
                + " BusinessAddressCountry='Norway' LastModificationTime='" + Early + "'/><Group Name='Work'><Member>carl</Member></Group>" + wab);
            // Ann's three-word title must split into first, middle and last names, and only her
            // Family membership is expected to reach the WAB, not the system group.
            WriteAccount("<Group Id='urn:g:family' Title='Family'/><Group Id='urn:g:system' Title='System Group: My Contacts'/>"
                + "<Contact Id='urn:c:ann' Title='Ann Marie Lee' Updated='" + Early + "'>"
                + "<GroupMembership HRef='urn:g:family'/><GroupMembership HRef='urn:g:system'/>"
                + "<EMail Address='a1@x.org' Rel='#home'/><EMail Address='a2@x.org' Rel='#work'/>"
                + "<PhoneNumber Value='ah' Rel='#home'/><PhoneNumber Value='aw' Rel='#work'/><PhoneNumber Value='am' Rel='#mobile'/>"
                + "<PhoneNumber Value='ahf' Rel='#home_fax'/><PhoneNumber Value='awf' Rel='#work_fax'/>"
                + "<PostalAddress Value='5 Home Rd' Rel='#home'/><PostalAddress Value='6 Work Rd' Rel='#work'/></Contact>" + online);
        }

        private static WabContact WabContact(string fullName)
        {
            // The fullName must equal what Tools.SetName builds from the three name parts, e.g.
            // "Ann Marie Lee". Single throws if no contact or more than one contact matches.
            return Single<WabContact>(new WabBroker().Contacts, c => Tools.SetName(c.FirstName, c.MiddleName, c.LastName), fullName);
        }

        private static string WabGroups(WabContact contact)
        {
            // ContactGroups is keyed by EntryID, and each value is an ArrayList of groups; their
            // names are joined in stored order.
            return string.Join(", ", ((ArrayList)new WabBroker().ContactGroups[contact.EntryID]).Cast<NKTWABLib.Group>().Select(g => g.Name));
        }

        [Fact]
        public void TwoWayCreatesTheContactsEachSideLacks()
        {
            WriteOneOnEachSide();

            Assert.True(SignIn().SyncWabGoogle(SyncMode.TwoWay));

            Contact carl = OnlineContact("Carl Berg");
            Assert.Equal("c1@x.org home; c2@x.org home", Emails(carl));
            // Phones keep WAB field order: business, business fax, home, home fax, mobile.
            Assert.Equal("w1 work; wf work_fax; h1 home; hf home_fax; m1 mobile", Phones(carl));
            // Address parts are joined with ", ", e.g. street, city and postal code give "1 Main
            // St, Oslo, 0150".
            Assert.Equal("1 Main St, Oslo, 0150 home; Bergen, Norway work", Addresses(carl));
            Assert.Equal("Work", GroupTitles(carl));

            WabContact ann = WabContact("Ann Marie Lee");
            Assert.Equal(new[] { "Ann", "Marie", "Lee", "a1@x.org", "a2@x.org", "ah", "aw", "am", "ahf", "awf", "5 Home Rd", "6 Work Rd" },
                new[] { ann.FirstName, ann.MiddleName, ann.LastName, ann.Email1Address, ann.Email2Address, ann.HomeTelephoneNumber,
                    ann.BusinessTelephoneNumber, ann.MobileTelephoneNumber, ann.HomeFaxNumber, ann.BusinessFaxNumber,
                    ann.HomeAddressStreet, ann.BusinessAddressStreet });
            Assert.Equal("Family", WabGroups(ann));
            Assert.NotEqual(default, ann.LastModificationTime);
        }

        [Fact]
        public void TwoWayFillsWhatEachSideLacksWithoutJoiningAGroupTwice()
        {
            WriteWab("<Contact EntryID='dora' FirstName='Dora' LastName='Lind' Email1Address='d1@x.org' MobileTelephoneNumber='m1'"
                + " LastModificationTime='" + Early + "'/><Group Name='Friends'><Member>dora</Member></Group>");
            // Dora is older in the WAB (Early) than online (Late), and the Friends group exists on
            // both sides.
            WriteAccount("<Group Id='urn:g:friends' Title='Friends'/><Contact Id='urn:c:dora' Title='Dora Lind' Updated='" + Late + "'>"
                + "<GroupMembership HRef='urn:g:friends'/><EMail Address='d2@x.org' Rel='#home'/><PhoneNumber Value='h1' Rel='#home'/>"
                + "<PostalAddress Value='7 Oak St' Rel='#home'/></Contact>");

            Assert.True(SignIn().SyncWabGoogle(SyncMode.TwoWay));

            Contact dora = OnlineContact("Dora Lind");
            // The online side keeps d2 first and appends the WAB's d1.
            Assert.Equal("d2@x.org home; d1@x.org home", Emails(dora));
            Assert.Equal("h1 home; m1 mobile", Phones(dora));
            Assert.Equal("Friends", GroupTitles(dora));
            WabContact wDora = WabContact("Dora Lind");
            // The empty Email3Address shows that only the one missing address was copied into the
            // WAB.
            Assert.Equal(new[] { "d1@x.org", "d2@x.org", "", "h1", "m1", "7 Oak St" },
                new[] { wDora.Email1Address, wDora.Email2Address, wDora.Email3Address, wDora.HomeTelephoneNumber,
                    wDora.MobileTelephoneNumber, wDora.HomeAddressStreet });
            Assert.Equal("Friends", WabGroups(wDora));
        }

        [Fact]
        public void LocalToGoogleRunsOnlyTheWabToOnlineDirection()
        {
            Write("wab.xml", "<wab><Folder Name='Other'/></wab>");
            // Precondition: a WAB holding only the Other folder yields no contacts.
            Assert.Empty(new WabBroker().Contacts);
            WriteOneOnEachSide();

            Assert.True(SignIn().SyncWabGoogle(SyncMode.LocalToGoogle));

            Assert.Equal("c1@x.org home; c2@x.org home", Emails(OnlineContact("Carl Berg")));
            // Ann was not copied, so the WAB still holds Carl alone.
            Assert.Single(new WabBroker().Contacts);
        }

        [Fact]
        public void GoogleToLocalRunsOnlyTheOnlineToWabDirection()
        {
            WriteOneOnEachSide();

            Assert.True(SignIn().SyncWabGoogle(SyncMode.GoogleToLocal));

            // Carl was not uploaded, so only Ann is online.
            Assert.Single(Online().Contacts);
            Assert.Equal("Family", WabGroups(WabContact("Ann Marie Lee")));
        }

        [Fact]
        public void DuplicateNamesAreSkippedBothWaysAndReported()
        {
            // Both WAB Eves share this suffix; eve2 has no email.
            string eve = " FirstName='Eve' LastName='Hart' LastModificationTime='" + Early + "'/>";
            WriteOneOnEachSide("<Contact EntryID='eve1' Email1Address='e1@x.org'" + eve + "<Contact EntryID='eve2'" + eve,
                "<Contact Id='urn:c:eve' Title='Eve Hart' Updated='" + Late + "'><EMail Address='e3@x.org' Rel='#home'/></Contact>");

            // The sync returns false because the duplicate names are reported.
            Assert.False(SignIn().SyncWabGoogle(SyncMode.TwoWay));

            Assert.Equal("e3@x.org home", Emails(OnlineContact("Eve Hart")));
            // Neither Eve gained e3 from online, so both keep their original first email.
            Assert.Equal(new[] { "e1@x.org", "" }, new WabBroker().Contacts.Cast<WabContact>()
                .Where(c => c.FirstName == "Eve").Select(c => c.Email1Address));
            // Single throws when nothing matches, so these two calls assert that Carl and Ann
            // still synced despite the duplicates.
            OnlineContact("Carl Berg");
            WabContact("Ann Marie Lee");
            AssertEveReported();
        }
    }
}
