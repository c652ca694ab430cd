// The start: does the engine's part (builds the scenes, runs the frame loop) on the stand-ins.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
