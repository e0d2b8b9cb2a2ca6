// The caller's part: signs in online, then synchronizes one local address book with the account.
// Usage: <outlook|wab> <TwoWay|LocalToGoogle|GoogleToLocal> <user> <password>
using System;
using System.IO;
using HamsterSyncDll;

SyncMode mode;
if (args.Length != 4 || (args[0] != "outlook" && args[0] != "wab") || !Enum.TryParse(args[1], out mode))
{
    Console.Error.WriteLine("usage: <outlook|wab> <TwoWay|LocalToGoogle|GoogleToLocal> <user> <password>");
    return 2;
}

BrokerBank bank = new BrokerBank();
if (!bank.InitializeGoogleBroker(args[2], args[3]))
{
    Console.Error.WriteLine("The online account " + args[2] + " could not be reached.");
    return 1;
}

Synchronizer synchronizer = new Synchronizer(bank);
bool synchronized = args[0] == "wab" ? synchronizer.SyncWabGoogle(mode) : synchronizer.SyncOutlookGoogle(mode);
Console.WriteLine(synchronized
    ? "Everything was synchronized."
    : "Some names were skipped as duplicates; they are listed in " + Path.GetTempPath() + "errorrpt.htm");
return 0;
