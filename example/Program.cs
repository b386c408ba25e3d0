namespace MWLLLauncher.Example
{
    using System;

    /// <summary>
    /// Prints the guest GameSpy login username, then the access token.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine(GameSpyLoginHandler.GetGSLoginUsername());
            Console.WriteLine(GameSpyLoginHandler.AccessToken);
        }
    }
}
