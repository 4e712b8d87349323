using System;

// The start: builds the scenes, loads "00 - Loading" and reads typed commands until quit, then ends the scene.
public static class Program
{
    public static void Main()
    {
        Host.Start();
        string line;
        while ((line = Console.ReadLine()) != null && Host.Run(line)) { }
        Host.Quit();
    }
}
