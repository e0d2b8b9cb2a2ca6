/*
 * Splits a display name into first, middle and last parts, joins parts back into one
 * space-separated name, and tests strings for blankness.
 */
using System;

namespace HamsterSyncDll
{
	internal class Tools
	{
		/// <summary>
		/// Assigns only the parts it finds; unassigned ref values keep their old contents. For
		/// example, "Ann Marie Lee" gives Ann, Marie and Lee, while "Lee" sets only lastname.
		/// </summary>
		public static void ParseName( string name, ref string firstname, ref string middlename, ref string lastname )
		{
			name = name.Trim( );
			// Splitting on single spaces turns a double space into an empty piece: "Ann  Lee"
			// becomes three pieces, with an empty middle.
			string[ ] nameSpan = name.Split( new char[ ]{' '} );
			
			if ( nameSpan.Length == 1 )
			{
				lastname = nameSpan[ 0 ].Trim( );
			}
			else if ( nameSpan.Length == 2 )
			{
				firstname = nameSpan[ 0 ].Trim( );
				lastname = nameSpan[ 1 ].Trim( );
			}
			else if ( nameSpan.Length >= 3 )
			{
				firstname = nameSpan[ 0 ].Trim( );
				for( int i = 1 ; i < nameSpan.Length - 1 ; i++ )
				{
					if ( middlename != String.Empty )
						middlename += " ";

					middlename += nameSpan[ i ].Trim( );
				}
				lastname = nameSpan[ nameSpan.Length - 1 ].Trim( );
			}
		}

		/// <summary>
		/// Null or empty parts are skipped, so (null, "", "Lee") gives "Lee".
		/// </summary>
		public static string SetName( string firstname, string middlename, string lastname )
		{
			string name = String.Empty;
			if ( firstname != null && firstname != string.Empty )
				name += firstname.Trim( );

			if ( middlename != null && middlename != string.Empty )
			{
				if ( name.Length != 0 )
					name += " ";
				name += middlename.Trim( );
			}
			
			if ( lastname != null && lastname != string.Empty )
			{
				if ( name.Length != 0 )
					name += " ";
				name += lastname.Trim( );
			}
			
			return name.Trim( );
		}

		/// <summary>
		/// True for null, empty or whitespace-only input.
		/// </summary>
		public static bool IsEmpty( string field )
		{
			if ( field != null )
				field = field.Trim( );

			if ( field == null || field == String.Empty )
				return true;
			return false;
		}
	}
}
