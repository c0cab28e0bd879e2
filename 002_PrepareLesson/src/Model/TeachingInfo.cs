/*
 * Holds one teaching assignment, with teacher, lesson, grade and class ids and their names, read
 * from a JSON object.
 */
using Newtonsoft.Json.Linq;

namespace PrepareLesson.Model
{
    public class TeachingInfo
    {
        public int teacher_id;
        public int lesson_id;
        public string lesson_name;
        public int grade_id;
        public string grade_name;
        public int class_id;
        public string class_name;

        public TeachingInfo(JObject jo)
        {
            // teacher_id comes from the classTeacherId key, and plain int conversion throws on a
            // null value.
            teacher_id = jo["classTeacherId"].ToObject<int>();
            class_id = jo["classId"].ToObject<int>();
            class_name = jo["className"].ToObject<string>();
            lesson_id = jo["lessonId"].ToObject<int>();
            lesson_name = jo["lessonName"].ToObject<string>();
            grade_id = jo["gradeId"].ToObject<int>();
            grade_name = jo["gradeName"].ToObject<string>();
        }
    }
}
