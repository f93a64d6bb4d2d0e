// Stand-in for the Unity player: starts a scene and runs frames, taking input from a script
using System;
using System.IO;
using System.Text;

string scene = null, input = null;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
    else if (args[i] == "--input" && i + 1 < args.Length) input = args[++i];
}   // other arguments are the game's own; it reads them with Environment.GetCommandLineArgs
if (string.IsNullOrEmpty(scene))
{
    Console.Error.WriteLine("usage: Player --scene NAME [--input FILE] [game arguments...]");
    return 2;
}
if (input != null && !File.Exists(input))
{
    Console.Error.WriteLine("no such input file: " + input);
    return 2;
}
var utf8 = new UTF8Encoding(false);
Console.OutputEncoding = utf8;
var player = UnityEngine.StandIn.Player.Start(scene);
using (TextReader script = input != null ? new StreamReader(input, utf8) : new StreamReader(Console.OpenStandardInput(), utf8))
    player.Run(script, Console.Out);
if (!player.Quit) UnityEngine.Application.Quit();   // the window closes: behaviours get OnApplicationQuit, as in Unity
return player.ExitCode;
