using System;

/// <summary>
/// The start: builds the scene, then carries out the commands on standard input until quit.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var scene = new Scene();
        string line;
        while ((line = Console.ReadLine()) != null && scene.Command(line))
        {
        }
    }
}
