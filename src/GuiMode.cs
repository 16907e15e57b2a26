namespace PumpkinCarving
{
    //which screen the game shows
    public enum GuiMode
    {
        Splash,
        MainMenu,
        Carve,
        Showoff,
        Exit
    }

    public enum ThumbstickDir
    {
        Up,
        Down,
        Left,
        Right
    }
}
