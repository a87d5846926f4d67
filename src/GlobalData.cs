public class GlobalData {
    /// <summary>
    /// The logged-in player's name, set by the menu scene.
    /// </summary>
    public static string username;
}
