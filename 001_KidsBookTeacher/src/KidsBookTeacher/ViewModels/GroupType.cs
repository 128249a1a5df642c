namespace KidsBookTeacher.ViewModels
{
    /// <summary>What the pupil list shows: a class group or the pupils with a tag.</summary>
    public enum GroupType
    {
        Group,
        Property
    }
}
