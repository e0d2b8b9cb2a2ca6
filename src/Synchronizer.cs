/*
 * Matches contacts between Google and a local store (Outlook or the WAB address book) by full name
 * and copies changes in one or both directions. Each public sync method first initializes and
 * refreshes the brokers. It then builds tables of the names that more than one contact holds on
 * each side, and runs the local-to-Google pass before the Google-to-local pass. Each pass updates
 * matched pairs whose modification times differ and creates unmatched contacts on the other side.
 * It returns the contacts skipped for duplicated names, and WriteErrorRpt appends those to an HTML
 * report in the temp folder.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;

using GD = Google.GData;
using GDClient = Google.GData.Client;
using GDExtensions = Google.GData.Extensions;
using GC = Google.Contacts;

using Outlook = Microsoft.Office.Interop.Outlook;

using NKTWABLib;


namespace HamsterSyncDll
{
	/// <summary>
	/// Summary description for Synchronizer.
	/// </summary>
	public class Synchronizer
	{
		/// <summary>
		/// Shared holder of the Google, Outlook and WAB brokers; every factory in this class is
		/// built from it.
		/// </summary>
		private BrokerBank _brokerBank;
		private GoogleContactFactory _googleFactory;
		/// <summary>
		/// Assigned only inside SyncOutlookGoogle, so FromGoogleToOutlook depends on being called
		/// from there.
		/// </summary>
		private OutlookContactFactory _outlookFactory;
		/// <summary>
		/// Assigned only inside SyncWabGoogle, which FromGoogleToWab relies on.
		/// </summary>
		private WabContactFactory _wabFactory;

		public Synchronizer( BrokerBank brokerBank )
		{
			this._brokerBank = brokerBank;
			this._googleFactory = new GoogleContactFactory( this._brokerBank );
		}

		~Synchronizer( )
		{	
		}


		#region Outlook Google related
		public bool SyncOutlookGoogle( SyncMode mode )
		{
			// Removes the previous report so the file holds only this run's failures, which both
			// passes may append to.
			File.Delete( Path.GetTempPath() + "errorrpt.htm" );
			bool bIsSynchronized = true;
			// The Outlook broker must exist before it is refreshed and before
			// CheckOutlookDuplicates reads its contact list.
			this._brokerBank.InitializeOutlookBroker( );

			// Refresh the Broker
			this._brokerBank.GoBroker.RefreshBroker( );
			this._brokerBank.OuBroker.RefreshBroker( );

			// Initialiaze duplicate cantact hashtable
			Hashtable googleChecks = CheckGoogleDuplicates( );
			// Both duplicate tables are built from the refreshed lists before either pass creates
			// contacts, and both passes share them.
			Hashtable outlookChecks = CheckOutlookDuplicates( );

			this._outlookFactory = new OutlookContactFactory( this._brokerBank );

			ArrayList googleContacts = this._brokerBank.GoBroker.Contacts;
			ArrayList outlookContacts = this._brokerBank.OuBroker.Contacts;

			ArrayList FailedToOutlook;
			// In TwoWay mode, local to Google runs first, then Google to local.
			if ( mode == SyncMode.TwoWay || mode == SyncMode.LocalToGoogle )
			{
				// TwoWay enters both branches in this order, LocalToGoogle only this one,
				// GoogleToLocal only the next.
				ArrayList failedList = FromOutlookToGoogle( outlookContacts, googleContacts, outlookChecks, googleChecks );

				if ( failedList.Count > 0 )
				{
					// The "Outlook" tag tells WriteErrorRpt to treat the failed items as Outlook
					// contacts.
					WriteErrorRpt( "Outlook", failedList );
					bIsSynchronized = false;
				}
			}
			if ( mode == SyncMode.TwoWay || mode == SyncMode.GoogleToLocal )
			{
				FailedToOutlook = FromGoogleToOutlook( googleContacts, outlookContacts, googleChecks, outlookChecks );

				if ( FailedToOutlook.Count > 0 )
				{
					WriteErrorRpt( "Google", FailedToOutlook );
					bIsSynchronized = false;
				}
			}
			// True only when no pass that ran reported a duplicate-name failure.
			return bIsSynchronized;
		}

		#region Outlook
		/// <summary>
		/// 
		/// </summary>
		/// <param name="oContacts"></param>
		/// <param name="gContacts"></param>
		/// <param name="oDuplicates"></param>
		/// <param name="gDuplicates"></param>
		/// <returns>Return a failed list if failed</returns>
		private ArrayList FromOutlookToGoogle( ArrayList oContacts, ArrayList gContacts, Hashtable oDuplicates, Hashtable gDuplicates )
		{
			// Outlook contacts with no Google match are collected here and created only after the
			// loop, so new contacts are not matched within this pass.
			ArrayList arContacts = new ArrayList( );
			ArrayList arSyncNotOk = new ArrayList( );

			for ( int i = 0 ; i < oContacts.Count ; i++ )
			{
				Outlook.ContactItem oContact = ( Outlook.ContactItem )oContacts[ i ];
				GC.Contact gContact = null;

				// For example, first "Ann", middle null and last "Lee" give "Ann Lee", which must
				// equal a Google Title exactly, case included.
				string oName = Tools.SetName( oContact.FirstName,oContact.MiddleName, oContact.LastName );
				oName = oName.Trim();

				// Contacts with no name parts are never matched, created or reported.
				if ( oName != string.Empty )
				{
					#region PseudoCode
					// ----------------------------------------------
					// check both this oName is unique, if unique, sync them		
					// ----------------------------------------------
					#endregion

					#region Search ol oContacts against g gContacts
					for ( int j = 0 ; j < gContacts.Count ; j++ )
					{
						string gName = ( ( GC.Contact )gContacts[ j ] ).Title;

						// The first equal title wins; a name held by several contacts is rejected
						// by the duplicate check below rather than resolved here.
						if ( oName == gName )
						{
							gContact = ( GC.Contact )gContacts[ j ];
							break;
						}
					}

					if ( gContact == null )
					{
						arContacts.Add( oContacts[i] );
						continue;
					}
					#endregion

					#region Check whether oContact and gContact modified or not
					DateTime oe = oContact.LastModificationTime;
					// Any difference in the timestamps counts as a change, whichever side is
					// newer; only exact equality means both are unchanged.
					int n = DateTime.Compare( oe, gContact.Updated );

					if ( n == 0 )
					{
						// Both no change, don't do anything
						continue;
					}
					#endregion
					else	// no equal, sync need
					{
						#region Outlook Duplicated Name Exist
						// Check duplicates, caller must make sure either outlook or google has a duplicate name without same EntryID/id
						if( gDuplicates.Contains( oName ) || oDuplicates.Contains( oName ) )
						{
							// Failed list
							arSyncNotOk.Add( oContact );
							// The duplicate check runs only after a match with differing times, so
							// an unchanged duplicated name is neither updated nor reported.
							continue;
						}

						// The Google broker is sent the update only when the factory reports that
						// it changed the Google contact.
						if ( this._googleFactory.UpdateContactFromOutlook( gContact, oContact ) )
							this._brokerBank.GoBroker.UpdateConact( gContact );
						#endregion
					} // syn passed and if oContact.Name != "" && gContact.Title.Text == oContact.Name 
				} // if ( oName != string.Empty )
			} // for ( int i = 0 ; i < oContacts.Count ; i++ )

			for ( int i = 0 ; i < arContacts.Count ; i++ )
			{
				Outlook.ContactItem nContact = ( Outlook.ContactItem )arContacts[ i ];
				// Each unmatched Outlook item becomes a new Google contact built by the factory
				// and created through the broker.
				this._brokerBank.GoBroker.CreateConact( this._googleFactory.CreateContactFromOutlook( nContact ) );
			}

			// An empty list means no duplicate-name conflicts in this direction.
			return arSyncNotOk;
		}
		
		/// <summary>
		/// Mirrors FromOutlookToGoogle in the other direction. It matches each non-empty Google
		/// Title against Outlook full names and writes changes into Outlook items.
		/// </summary>
		private ArrayList FromGoogleToOutlook( ArrayList gContacts, ArrayList oContacts, Hashtable gDuplicates, Hashtable oDuplicates )
		{
			ArrayList arContacts = new ArrayList( );
			ArrayList arSyncNotOk = new ArrayList( );

			for ( int i = 0 ; i < gContacts.Count ; i++ )
			{
				GC.Contact gContact = ( GC.Contact )gContacts[ i ];
				Outlook.ContactItem oContact = null;

				string gName = gContact.Title;
				if ( gName != string.Empty )
				{
					#region Search g gContacts against ol oContacts
					for ( int j = 0 ; j < oContacts.Count ; j++ )
					{
						// The Outlook name is rebuilt for every comparison, so the scan costs
						// Google count times Outlook count.
						string oName = Tools.SetName( ( ( Outlook.ContactItem )oContacts[ j ] ).FirstName, ( ( Outlook.ContactItem )oContacts[ j ] ).MiddleName, ( ( Outlook.ContactItem )oContacts[ j ] ).LastName );
						oName = oName.Trim( );
						if ( gName == oName )
						{
							oContact = ( Outlook.ContactItem )oContacts[ j ];
							break;
						}
					}

					if ( oContact == null )
					{
						arContacts.Add( gContacts[ i ] );
						continue;
					}
					#endregion

					#region Check whether oContact and gContact modified or not
					DateTime oe = oContact.LastModificationTime;
					int n = DateTime.Compare( oe, gContact.Updated );

					if ( n == 0 )
					{
						// Both no change, don't do anything
						continue;
					}
					#endregion
					else	// no equal, sync need
					{
						#region Check duplicates
						// Caller must make sure either outlook or google has a duplicate name without same EntryID/id
						if( gDuplicates.Contains( gName ) || oDuplicates.Contains( gName ) )
						{
							// Failed list
							arSyncNotOk .Add( gContact );
							continue;
						}
						#endregion
					
						// The factory changes the Outlook item in memory, and the Save that
						// follows writes it to Outlook. Unlike the Google direction, the save
						// happens without checking whether anything changed.
						this._outlookFactory.UpdateContactFromGoogle( oContact, gContact );
						oContact.Save( );
					} // syn passed and if oContact.Name != "" && gContact.Title.Text == oContact.Name 
				} // if ( oName != string.Empty )
			} // for ( int i = 0 ; i < oContacts.Count ; i++ )

			for ( int i = 0 ; i < arContacts.Count ; i++ )
			{
				GC.Contact nContact = ( GC.Contact )arContacts[ i ];
				// Each new Outlook item is saved as soon as it has been created from the Google
				// contact.
				this._outlookFactory.CreateContactFromGoogle( nContact ).Save( );
			}

			return arSyncNotOk;
		}
		#endregion
		#endregion

		#region WAB Google related

		/// <summary>
		/// Follows the same flow as SyncOutlookGoogle, using the WAB broker, its duplicate table
		/// and the WAB factory.
		/// </summary>
		public bool SyncWabGoogle( SyncMode mode )
		{
			File.Delete( Path.GetTempPath() + "errorrpt.htm" );
			bool bIsSynchronized = true;
			// The WAB broker must exist before it is refreshed and before CheckWabDuplicates reads
			// its contacts.
			this._brokerBank.InitializeWabBroker( );

			// Refresh the Broker
			this._brokerBank.GoBroker.RefreshBroker( );
			this._brokerBank.WaBroker.RefreshBroker( );

			// Initialiaze duplicate cantact hashtable
			Hashtable googleChecks = CheckGoogleDuplicates( );
			Hashtable wabChecks = CheckWabDuplicates( );

			this._wabFactory = new WabContactFactory( this._brokerBank );

			ArrayList googleContacts = this._brokerBank.GoBroker.Contacts;
			ArrayList wabContacts = this._brokerBank.WaBroker.Contacts;
			ArrayList FailedToWab, FailedToGoogleList;
			if ( mode == SyncMode.TwoWay || mode == SyncMode.LocalToGoogle )
			{
				FailedToGoogleList = FromWabToGoogle( wabContacts, googleContacts, wabChecks, googleChecks );
				if ( FailedToGoogleList.Count > 0 )
				{
					// The "Wab" tag makes WriteErrorRpt cast the failed items to WAB contacts.
					WriteErrorRpt( "Wab", FailedToGoogleList );
					bIsSynchronized = false;
				}
			}
			if ( mode == SyncMode.TwoWay || mode == SyncMode.GoogleToLocal )
			{
				FailedToWab = FromGoogleToWab( googleContacts, wabContacts, googleChecks, wabChecks );
				if ( FailedToWab.Count > 0 )
				{
					WriteErrorRpt( "Google", FailedToWab );
					bIsSynchronized = false;
				}
			}
			return bIsSynchronized;
		}

		#region WAB
		/// <summary>
		/// 
		/// </summary>
		/// <param name="wContacts"></param>
		/// <param name="gContacts"></param>
		/// <param name="wDuplicates"></param>
		/// <param name="gDuplicates"></param>
		/// <returns>Return a failed list if failed</returns>
		private ArrayList FromWabToGoogle( ArrayList wContacts, ArrayList gContacts, Hashtable wDuplicates, Hashtable gDuplicates )
		{
			ArrayList arContacts = new ArrayList( );
			ArrayList arSyncNotOk = new ArrayList( );

			for ( int i = 0 ; i < wContacts.Count ; i++ )
			{
				Contact wContact = ( Contact )wContacts[ i ];
				GC.Contact gContact = null;

				// SetName already trims its result, so the name can be compared to Google titles
				// directly.
				string wName = Tools.SetName( wContact.FirstName,wContact.MiddleName, wContact.LastName );

				if ( wName != string.Empty )
				{
					#region PseudoCode
					// ----------------------------------------------
					// check both this wName is unique, if unique, sync them		
					// ----------------------------------------------
					#endregion

					#region Search w wContacts against g gContacts
					for ( int j = 0 ; j < gContacts.Count ; j++ )
					{
						string gName = ( ( GC.Contact )gContacts[ j ] ).Title;

						if ( wName == gName )
						{
							gContact = ( GC.Contact )gContacts[ j ];
							break;
						}
					}

					if ( gContact == null )
					{
						arContacts.Add( wContact );
						continue;
					}
					#endregion

					#region Check whether wContact and gContact modified or not
					DateTime we = wContact.LastModificationTime;
					int nCompare = DateTime.Compare( we, gContact.Updated );
					// Here the duplicate test decides before the timestamps do, so a duplicated
					// name is reported even when both sides are unchanged.
					bool bIsDuplicated = gDuplicates.Contains( wName ) || wDuplicates.Contains( wName );
					#endregion

					#region Check duplicates
					// Caller must make sure either outlook or google has a duplicate name without same EntryID/id
					if( bIsDuplicated )
					{
						// Failed list
						arSyncNotOk .Add( wContact );
						continue;
					}
					#endregion
					
					// sync only when modification times differ
					if ( nCompare != 0 && this._googleFactory.UpdateContactFromWab( gContact, wContact ) )
						this._brokerBank.GoBroker.UpdateConact( gContact );
				} // if ( wName != string.Empty )
			} // for ( int i = 0 ; i < wContacts.Count ; i++ )

			for ( int i = 0 ; i < arContacts.Count ; i++ )
			{
				Contact nContact = ( Contact )arContacts[ i ];
				// Unmatched WAB contacts are created on Google after the loop, as in the Outlook
				// pass.
				this._brokerBank.GoBroker.CreateConact( this._googleFactory.CreateContactFromWab( nContact ) );
			}

			return arSyncNotOk;
		}
		
		private ArrayList FromGoogleToWab( ArrayList gContacts, ArrayList wContacts, Hashtable gDuplicates, Hashtable wDuplicates )
		{
			ArrayList arContacts = new ArrayList( );
			ArrayList arSyncNotOk = new ArrayList( );

			for ( int i = 0 ; i < gContacts.Count ; i++ )
			{
				GC.Contact gContact = ( GC.Contact )gContacts[ i ];
				Contact wContact = null;

				string gName = gContact.Title;

				if ( gName != string.Empty )
				{
					#region Search g gContacts against w wContacts
					for ( int j = 0 ; j < wContacts.Count ; j++ )
					{
						Contact wCo = ( Contact )wContacts[ j ];
						string wName = Tools.SetName( wCo.FirstName, wCo.MiddleName, wCo.LastName );

						if ( gName == wName )
						{
							wContact = wCo;
							break;
						}
					}

					if ( wContact == null )
					{
						arContacts.Add( gContacts[ i ] );
						continue;
					}
					#endregion

					#region Check whether wContact and gContact modified or not
					DateTime we = wContact.LastModificationTime;
					int n = DateTime.Compare( we, gContact.Updated );
					// Computed before the time check but used only when the times differ, so
					// unchanged duplicated names go unreported in this direction.
					bool bIsDuplicated = gDuplicates.Contains( gName ) || wDuplicates.Contains( gName );

					if ( n == 0 )
					{
						// Both no change, don't do anything
						continue;
					}
					#endregion
					else	// no equal, sync need
					{
						#region Check duplicates
						// Caller must make sure either outlook or google has a duplicate name without same EntryID/id
						if( bIsDuplicated )
						{
							// Failed list
							arSyncNotOk .Add( gContact );
							continue;
						}
						#endregion
					
						// Changes the WAB contact from Google data, and the Save that follows
						// persists it every time.
						this._wabFactory.UpdateContactFromGoogle( wContact, gContact );
						wContact.Save( );
					} // syn passed and if oContact.Name != "" && gContact.Title.Text == oContact.Name 
				} // if ( oName != string.Empty )
			} // for ( int i = 0 ; i < oContacts.Count ; i++ )

			for ( int i = 0 ; i < arContacts.Count ; i++ )
			{
				GC.Contact nContact = ( GC.Contact )arContacts[ i ];
				// Each new WAB contact from the factory is saved immediately.
				this._wabFactory.CreateContactFromGoogle( nContact ).Save( );
			}

			return arSyncNotOk;
		}
		#endregion
		#endregion

		/// <summary>
		/// Appends one complete html/body section per call, so a two-way run with failures both
		/// ways leaves two sections in one file.
		/// </summary>
		private void WriteErrorRpt( string failedName, ArrayList failedList )
		{
			try
			{
				using StreamWriter writer = File.AppendText( Path.GetTempPath() + "errorrpt.htm" );
			
				writer.WriteLine( "<html>\n<body>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=ISO-8859-1\">\n" );
				// The tags "Outlook" and "Wab" select the local-to-Google heading and "Google"
				// selects the reverse one; any other tag writes no heading.
				if (failedName == "Outlook" || failedName == "Wab" )
					writer.WriteLine( DateTime.Now.ToString( ) + ": when synchronize Google contacts using local contacts, items in local contacts having following names cannot be sync'd because either in Google or local contact the name is owned by mutiple contacts<br>" );
				else if ( failedName == "Google" )
					writer.WriteLine( DateTime.Now.ToString( ) + ": when synchronize local contacts using Google contacts, items in Google contacts having following names cannot be sync'd because either in Google or local contact the name is owned by mutiple contacts<br>" );
			
				writer.WriteLine( "<UL>" );
				for (int i = 0 ; i < failedList.Count ; i++)
				{
					// The tag must match the item type in failedList; a mismatched cast throws and
					// is caught below, leaving a partial report.
					if ( failedName == "Outlook" )
					{
						Outlook.ContactItem co = ( Outlook.ContactItem )failedList[ i ];

						writer.WriteLine( "<LI>" + Tools.SetName( co.FirstName, co.MiddleName, co.LastName ) + " (EntryID = " + co.EntryID + ") </LI>");
					}
					else if ( failedName == "Wab" )
					{
						Contact co = ( Contact )failedList[ i ];

						writer.WriteLine( "<LI>" + Tools.SetName( co.FirstName, co.MiddleName, co.LastName ) + " (EntryID = " + co.EntryID + ") </LI>");
					}
					else if ( failedName == "Google" )
					{
						GC.Contact co = ( GC.Contact )failedList[ i ];

						writer.WriteLine( "<LI>" + co.Title + " (ID = " + co.Id + ")</LI>");
					}
				}

				writer.WriteLine( "</UL>" );
				writer.WriteLine( "<a href='http://www.contactsync.example/node/13#errro1' target='_blank'>What is this?</a><br/><br/>" );
				writer.WriteLine( "\n</body>\n</html>\n" );

				writer.Close( );
			}
			catch( Exception e )
			{
				// Report errors are only traced, so a failed write never changes the sync result.
				Trace.WriteLine( e );
			}
		}

		#region Common
		/// <summary>
		/// Records each non-empty full name held by two or more Outlook contacts, with the first
		/// contact bearing it. For names A, B, A, A, the step i=0 finds A at j=2 and records it,
		/// while i=2 and i=3 are skipped.
		/// </summary>
		private Hashtable CheckOutlookDuplicates( )
		{
			Hashtable ht = new Hashtable( );
			ArrayList oContacts = this._brokerBank.OuBroker.Contacts;

			if ( null != oContacts )
			{
				for (int i = 0; i < oContacts.Count; i++)
				{
					Outlook.ContactItem outlookItem = ( Outlook.ContactItem )oContacts[ i ];
					string name1 = Tools.SetName( outlookItem.FirstName,outlookItem.MiddleName, outlookItem.LastName );

					// Skipping recorded names adds each name once and avoids Hashtable.Add
					// throwing on a repeated key.
					if ( !ht.Contains( name1 ) )
					{
						for (int j = i + 1; j < oContacts.Count; j++)
						{
							Outlook.ContactItem outlookItemEx = ( Outlook.ContactItem )oContacts[ j ];
							string name2 = Tools.SetName( outlookItemEx.FirstName,outlookItemEx.MiddleName, outlookItemEx.LastName);

							// Empty names are never recorded, matching the sync passes, which
							// ignore them.
							if ( name1 != string.Empty && name1 == name2 && !ht.Contains( name1 ) )
							{
								ht.Add( name1, outlookItem );
								break;
							}
						}
					}
				}
			}

			return ht;
		}

		/// <summary>
		/// Does the same as CheckOutlookDuplicates, but compares Google titles directly instead of
		/// rebuilding names.
		/// </summary>
		private Hashtable CheckGoogleDuplicates( )
		{
			Hashtable ht = new Hashtable( );
			ArrayList gContacts = this._brokerBank.GoBroker.Contacts;

			if ( gContacts != null )
			{
				for (int i = 0; i < gContacts.Count; i++)
				{
					GC.Contact googleItem = ( GC.Contact )gContacts[ i ];
					string name1 = googleItem.Title;
					if ( !ht.Contains( name1 ) )
					{
						for (int j = i + 1; j < gContacts.Count; j++)
						{
							GC.Contact googleItemEx = ( GC.Contact )gContacts[ j ];
							string name2 = googleItemEx.Title;
							if ( name1 != string.Empty && name1 == name2 && !ht.Contains( name1 ) )
							{
								ht.Add( name1, googleItem );
								break;
							}
						}
					}
				}
			}

			return ht;
		}

		/// <summary>
		/// Does the same as CheckOutlookDuplicates for WAB contacts, with names built by SetName.
		/// </summary>
		private Hashtable CheckWabDuplicates( )
		{
			Hashtable ht = new Hashtable( );
			ArrayList wContacts = this._brokerBank.WaBroker.Contacts;

			if ( null != wContacts )
			{
				for (int i = 0; i < wContacts.Count; i++)
				{
					Contact wabContact = ( Contact )wContacts[ i ];
					string name1 = Tools.SetName( wabContact.FirstName, wabContact.MiddleName, wabContact.LastName );

					if ( !ht.Contains( name1 ) )
					{
						for (int j = i + 1; j < wContacts.Count; j++)
						{
							Contact wabContactEx = ( Contact )wContacts[ j ];
							string name2 = Tools.SetName( wabContactEx.FirstName, wabContactEx.MiddleName, wabContactEx.LastName );
							
							if ( name1 != string.Empty && name1 == name2 && !ht.Contains( name1 ) )
							{
								ht.Add( name1, wabContact );
								break;
							}
						}
					}
				}
			}

			return ht;
		}
		#endregion
	}
}
