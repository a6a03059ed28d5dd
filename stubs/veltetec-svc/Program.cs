// Stand-in for the accelerator's service process, veltetec-svc.exe, which routes a game's traffic
// and is not to be had here. It routes nothing: ServiceHost starts it next to Veltetec.exe and
// stops it by closing its standard input, so it waits for that and then exits 0.
using System;

internal static class Program
{
    private static int Main()
    {
        Console.In.ReadToEnd();
        return 0;
    }
}
