// The console start of the game: builds the scene, then reads one command a line from standard input
// (click NAME, touch X Y, release, key NAME, wait SECONDS, screen). Arguments: --udp adds the UDP
// broadcast listener, --prefs FILE keeps the save in FILE.
using System;
using System.Text;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        int prefs = Array.IndexOf(args, "--prefs");
        if (prefs >= 0 && prefs + 1 < args.Length)
        {
            PlayerPrefs.filePath = args[prefs + 1];
        }
        Host.Build(Array.IndexOf(args, "--udp") >= 0);
        Host.Step();
        string line;
        while (!Host.Done && (line = Console.ReadLine()) != null)
        {
            if (!Host.Command(line))
            {
                break;
            }
        }
        // Unity writes PlayerPrefs when the application quits.
        PlayerPrefs.Save();
    }
}
