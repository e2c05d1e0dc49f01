// Stand-in for the Android head's entry point: starts the app on the headless platform and runs
// it until it quits. The server address comes from the app's saved settings (CAJA_SETTINGS), or
// from --address, which saves it there first as the app's own server search would.
using System;
using CajaAdicional.Start;

var index = Array.IndexOf(args, "--address");
if (index >= 0 && index + 1 < args.Length)
    CajaAdicional.Helpers.Settings.Address = args[index + 1];

var host = AppHost.Start();
host.Loop.Finished.Wait();
