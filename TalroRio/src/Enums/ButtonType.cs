namespace TalroRio.Enums
{
    // The button set MainWindow.SetButtons shows; None hides them all.
    public enum ButtonType
    {
        None,
        Download,
        Install,
        Update,
        News,
        Notes,
        Play
    }
}
