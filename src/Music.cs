/// <summary>
/// Only holds the music type enum: None or Main.
/// </summary>
public class Music
{
    public enum Type { None, Main }
}
