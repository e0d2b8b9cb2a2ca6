#region Using directives

using System;
using System.Collections;
using GD = Google.GData;
using GDClient = Google.GData.Client;
using GDExtensions = Google.GData.Extensions;
using GC = Google.Contacts;
using NKTWABLib;

#endregion

namespace HamsterSyncDll
{
	/// <summary>
	/// Loads the WAB contacts from one named folder, along with the groups each contact belongs to.
	/// </summary>
	public class WabBroker
	{		
		NKTWAB wab = new NKTWABClass();
		Folder mailFolder;
		private ArrayList _arContacts		= new ArrayList();
		public ArrayList Contacts
		{
			get { return _arContacts; }
		}

		/// <summary>
		/// Every contact gets an entry here, even when it belongs to no group.
		/// </summary>
		private Hashtable _contactGroups = new Hashtable(); // Contact entryID/groupArrayList
		public Hashtable ContactGroups // Contact entryID/groupArrayList
		{
			get
			{ return _contactGroups; }
		}

		public WabBroker()
		{
			RefreshBroker( );
		}

		public void RefreshBroker( )
		{
			// The folder must be resolved before contacts and groups are read from it.
			RefreshContactFolder( );

			_contactGroups.Clear( );

			// Refresh Contacts
			if ( mailFolder != null )
			{
				this._arContacts.Clear( );

				Contacts arcontacts = ( Contacts )mailFolder.Contacts;
				// WAB collections are 1-based, hence the i + 1 indexing.
				for (int i = 0; i < arcontacts.Count; i++)
				{
					this.Contacts.Add( arcontacts[ i + 1 ] );
					ArrayList ar = new ArrayList( );
					// Contacts must be loaded before groups, because the group loop looks up these
					// lists by EntryID.
					this._contactGroups.Add( arcontacts[ i + 1 ].EntryID, ar );
				}
			}

			// Refresh Groups
			if ( mailFolder == null )
				return;
			for (int i=0;i<mailFolder.Groups.Count;i++)
			{
				// Here we get the wGroup.
				Group wGroup=mailFolder.Groups[ (i+1) ];
				// len how many contacts a wGroup have
				for (int j=0;j<wGroup.Contacts.Count;j++)
				{
					Contact contact = wGroup.Contacts[j+1];	
					// put contact into _contactGroups, a hashtable
					ArrayList ar = ( ArrayList )_contactGroups[ contact.EntryID ];
					ar.Add( wGroup );
				}
			}

		}

		/// <summary>
		/// Picks the folder by its exact display name. If no folder matches, mailFolder keeps its
		/// previous value.
		/// </summary>
		private void RefreshContactFolder( )
		{
			// Our email box is inside the ROOT folder
			for (int i=0; i<wab.RootFolder.Folders.Count; i++)
			{
				// Get the email box
				Folder sub=wab.RootFolder.Folders[(i+1)];
				if ( sub != null )
				{
					// Save the email box location
					if (sub.Name=="Main Identity's Contacts")
					{
						mailFolder=sub;
						return;
					}
				}
			}		
		}

		public Group GetGroupByName( string name )
		{
			for( int i = 0 ; i < mailFolder.Groups.Count ; i++ )
			{
				Group g = mailFolder.Groups[ i + 1 ];
				if ( g.Name == name )
					return g;
			}

			// if not found, create a new group with specified name
			return CreateGroupByName( name );
		}

		Group CreateGroupByName( string name )
		{
			// The group is saved before the folder is reloaded, so the reloaded folder includes
			// it.
			Group g = mailFolder.Groups.Add( );
			g.Name = name;
			g.Save( );

			// Refresh mailFolder
			this.RefreshContactFolder( );
			
			return g;
		}
		
		public Contact CreateNewContact( )
		{
			IFolderContacts contacts = ( IFolderContacts )mailFolder.Contacts;
			return contacts.Add( );
		}
	}
}
