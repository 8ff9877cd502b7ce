using System;
using System.Threading;
using Bradaza.Asset;
using BradazaImplementationFramework;
using UnityEngine.StandIn;

namespace Host
{
    /// <summary>
    /// The start: `dotnet run --project host [-- --data FOLDER --frames N --desktop]`. Builds the app's
    /// scene (AppScene; with --desktop the older desktop flow's, host/DesktopScene.cs) in FOLDER (default:
    /// a fresh temporary folder) and runs the player loop, printing the app's state changes and log,
    /// until N frames have run, standard input closes or Ctrl+C; then the app quits and the web
    /// stand-in stops.
    /// </summary>
    public static class Program
    {
        static volatile bool stop;

        public static int Main(string[] args)
        {
            string data = null;
            int frames = -1;
            bool desktop = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--desktop") desktop = true;
                else if (i + 1 == args.Length) return Usage();
                else if (args[i] == "--data") data = args[++i];
                else if (args[i] == "--frames") frames = int.Parse(args[++i]);
                else return Usage();
            }

            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop = true; };
            new Thread(() => { string line; while ((line = Console.In.ReadLine()) != null) Commands.Pending.Enqueue(line); stop = true; }) { IsBackground = true }.Start();

            using (var scene = desktop ? AppScene.LoadDesktop(data, Console.WriteLine) : AppScene.Load(data, Console.WriteLine))
            {
                bool shown = false;
                for (int frame = 0; (!stop || !Commands.Pending.IsEmpty) && (frames < 0 || frame < frames); frame++)
                {
                    Engine.Tick();
                    if (!shown && scene.InEditScreen)
                    {
                        shown = true;
                        var avatar = BradazaAppManager.GetCurrentAvatarItem();
                        Console.WriteLine("Edit screen at frame " + frame + ": avatar \"" + avatar.name + "\" with figure \""
                            + avatar.GetComponentInChildren<FigureItem>()?.name + "\", rig \"" + avatar.GetComponentInChildren<RigItem>()?.name
                            + "\", mesh \"" + avatar.GetComponentInChildren<MeshItem>()?.name + "\"");
                    }
                    while (shown && Commands.Pending.TryDequeue(out var command)) Commands.Run(scene, command);
                    while (desktop && scene.Desktop.CurrentAppState != BradazaImplementationDesktopUIControl.AppState.Unknown
                           && Commands.Pending.TryDequeue(out var command)) DesktopCommands.Run(scene, command);
                }
                Console.WriteLine("Quitting");
            }
            return 0;
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: dotnet run --project host [-- [--data FOLDER] [--frames N] [--desktop]]");
            return 2;
        }
    }
}
