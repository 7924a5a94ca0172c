// Starts an arena's scene as Unity would load it, holds the keys and axes given for the whole run,
// runs the frames and prints the arena's status text.
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2 || (args[0] != "flame" && args[0] != "coin"))
        {
            Console.WriteLine("usage: flame|coin FRAMES [KEY | AXIS=VALUE ...] [--model-overrides DIR]");
            return 2;
        }
        TextMeshProUGUI status = args[0] == "flame" ? Scenes.Flame().Arena._text : Scenes.Coin().Arena._text;
        for (int i = 2; i < args.Length; i++)
        {
            string[] axis = args[i].Split('=');
            if (args[i] == "--model-overrides")
            {
                i++;
            }
            else if (axis.Length == 2)
            {
                Input.SetAxis(axis[0], float.Parse(axis[1], CultureInfo.InvariantCulture));
            }
            else
            {
                Input.SetKey(Enum.Parse<KeyCode>(args[i]), true);
            }
        }
        Engine.Run(int.Parse(args[1]));
        Console.WriteLine(status.text);
        return 0;
    }
}
