// The phone's part: starts the activity marked MainLauncher = true, then reads the user's actions
// from standard input, one a line (see README.md), until quit or the end of input.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Media;

for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--mic") AudioRecord.InputFile = args[i + 1];
    if (args[i] == "--speaker") AudioTrack.OutputFile = args[i + 1];
}

Host.Start(typeof(LorvaNor.MainActivity).Assembly.GetTypes()
    .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    int N(int i) => w.Length > i ? int.Parse(w[i]) : 0;
    float X(int i) => w.Length > i ? float.Parse(w[i], CultureInfo.InvariantCulture) : 0;
    try
    {
        switch (w.FirstOrDefault())
        {
            case "tap": Host.Tap(w[1], N(2), X(3)); break;
            case "drag": Host.Drag(w[1], N(2), X(3), X(4)); break;
            case "wait": Thread.Sleep(N(1)); break;
            case "back": Host.Back(); break;
            case "show": Console.Write(Host.Show(w[1], N(2))); break;
            case null: break;
            default: Console.WriteLine("unknown command: " + line); break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine(line + ": " + e.Message);
    }
}

Host.Shutdown();
// A song that is still playing ends with the process.
Environment.Exit(0);
