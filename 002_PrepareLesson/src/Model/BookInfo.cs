/*
 * Holds a textbook's id and name, filled by SubjectInfo's constructor.
 */
namespace PrepareLesson.Model
{
    public class BookInfo
    {
        public int id;
        public string name;
    }
}
