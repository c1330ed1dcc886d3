using System.Diagnostics;

/// <summary>
/// Times a piece of work and logs how long it took.
/// </summary>
public static class CrudeProfiler
{
    private static Stopwatch stopwatch = new Stopwatch();

    public static void StartTiming()
    {
        stopwatch.Reset();
        stopwatch.Start();
    }

    public static void PrintElapsed(string what)
    {
        UnityEngine.Debug.Log(what + " took " + stopwatch.ElapsedMilliseconds + " ms");
    }
}
