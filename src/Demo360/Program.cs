namespace Demo360
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Creates the framework and runs its game loop until exit.
            CFramework game = new CFramework();
            game.Run();
        }
    }
}
