/*
 * Reads standard input line by line and passes each line to a Scene, stopping when input ends or
 * Run returns false.
 */
using System;

namespace Example;

public static class Program
{
    public static void Main()
    {
        Scene scene = new Scene(Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null && scene.Run(line))
        {
        }
    }
}
