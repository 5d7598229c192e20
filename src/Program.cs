namespace StarCrossII
{
    #region Entry

    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The game is disposed once Run returns, even if it throws.
            using (Main game = new Main()) { game.Run(); }
        }
    }

    #endregion
}
