using System;
using System.Collections;
using System.IO;
using System.Linq;
using Google.Contacts;
using Xunit;

// The stores' folder (STUBS_DATA) and the error report's path are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HamsterSyncDll.Tests
{
    /// <summary>
    /// Gives each test its own folder of stores, and reads them back through the library's brokers.
    /// </summary>
    public abstract class StoreTest
    {
        protected const string User = "ann@example.org";
        protected const string Password = "secret";
        protected const string Early = "2026-01-01T10:00:00";
        protected const string Late = "2026-02-01T10:00:00";
        protected static readonly string ErrorReport = Path.GetTempPath() + "errorrpt.htm";
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        protected StoreTest()
        {
            Environment.SetEnvironmentVariable("STUBS_DATA", _folder);
            File.Delete(ErrorReport);
        }

        protected void Write(string file, string xml)
        {
            File.WriteAllText(Path.Combine(_folder, file), xml);
        }

        /// <summary>
        /// Rel='#home' stands for the full relationship URI.
        /// </summary>
        protected void WriteAccount(string xml)
        {
            xml = xml.Replace("Rel='#", "Rel='http://schemas.google.com/g/2005#");
            Write("google-" + User + ".xml", "<account Password='" + Password + "'>" + xml + "</account>");
        }

        /// <summary>
        /// Signs in as the example does.
        /// </summary>
        protected Synchronizer SignIn()
        {
            BrokerBank bank = new BrokerBank();
            Assert.True(bank.InitializeGoogleBroker(User, Password));
            return new Synchronizer(bank);
        }

        protected static GoogleBroker Online()
        {
            return new GoogleBroker("tests", User, Password);
        }

        protected static T Single<T>(ArrayList list, Func<T, string> name, string fullName)
        {
            return list.Cast<T>().Single(item => name(item) == fullName);
        }

        protected static Contact OnlineContact(string title)
        {
            return Single<Contact>(Online().Contacts, contact => contact.Title, title);
        }

        /// <summary>
        /// Values with the last part of their Rel, e.g. "555-0100 mobile; 555-0101 work".
        /// </summary>
        protected static string Phones(Contact contact)
        {
            return string.Join("; ", contact.Phonenumbers.Select(p => p.Value + " " + Kind(p.Rel)));
        }

        protected static string Emails(Contact contact)
        {
            return string.Join("; ", contact.Emails.Select(e => e.Address + " " + Kind(e.Rel)));
        }

        protected static string Addresses(Contact contact)
        {
            return string.Join("; ", contact.PostalAddresses.Select(a => a.Value + " " + Kind(a.Rel)));
        }

        protected static string GroupTitles(Contact contact)
        {
            GoogleBroker online = Online();
            return string.Join(", ", contact.GroupMembership.Select(m => online.GetGroupByHRef(m.HRef).Title).OrderBy(t => t));
        }

        /// <summary>
        /// The two local Eve Harts (eve1, eve2) under the local heading, then the online one under the Google heading.
        /// </summary>
        protected static void AssertEveReported()
        {
            string report = File.ReadAllText(ErrorReport);
            int[] at = new[] { "items in local contacts", "<LI>Eve Hart (EntryID = eve1) </LI>", "<LI>Eve Hart (EntryID = eve2) </LI>",
                "items in Google contacts", "<LI>Eve Hart (ID = urn:c:eve)</LI>" }.Select(s => report.IndexOf(s)).ToArray();
            Assert.DoesNotContain(-1, at);
            Assert.Equal(at.OrderBy(i => i), at);
        }

        private static string Kind(string rel)
        {
            return rel.Substring(rel.IndexOf('#') + 1);
        }
    }
}
