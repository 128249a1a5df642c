using KidsBookTeacher.Model;

namespace KidsBookTeacher.Helpers
{
    /// <summary>A gallery row: two photos or videos of the conversation (the second may be missing).</summary>
    public class Photogrouper
    {
        public Message Photo1 { get; set; }
        public Message Photo2 { get; set; }
    }
}
