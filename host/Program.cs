using System;

/// <summary>
/// The start: dotnet run --project host [block|link] [seed]. Commands come on standard input, one a
/// line; end of input acts as quit.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string program = args.Length > 0 ? args[0] : "block";
        int seed;
        if ((program != "block" && program != "link") || (args.Length > 1 && !int.TryParse(args[1], out seed)))
        {
            Console.Error.WriteLine("usage: dotnet run --project host -- [block|link] [seed]");
            return 2;
        }

        Console.Write(Host.Boot(program, args.Length > 1 ? int.Parse(args[1]) : (int?)null));
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine("> " + line);
            Console.Write(Host.Execute(line));
        }
        Host.Quit();
        return 0;
    }
}
