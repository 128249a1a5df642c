/*
 * Pairs a text name with an integer value; Name starts null, Value zero.
 */
namespace KidsBookTeacher
{
    public class GroupReportData
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }
}
