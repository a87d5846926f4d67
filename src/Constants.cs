public class Constants {
    /// <summary>
    /// The game server's base URL, ending in a slash; here the question server stand-in on this machine.
    /// </summary>
    public static string serverURL = "http://localhost:8765/";
}
