namespace KidsBookTeacher
{
    /// <summary>What waits to be attached: a file shared into the app, or a message copied from another pupil.</summary>
    public enum SharedFileTypeEnum
    {
        None,
        File,
        Copied
    }
}
