/*
 * Names the directions a contact synchronization can run.
 */
using Google.Contacts;
using Microsoft.Office.Interop.Outlook;
using NKTWABLib;

namespace HamsterSyncDll
{
    public enum SyncMode
    {
        TwoWay, LocalToGoogle, GoogleToLocal
    }
}
