// Stand-in for the game's servers: entry point for running it alone.
namespace StandInServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
