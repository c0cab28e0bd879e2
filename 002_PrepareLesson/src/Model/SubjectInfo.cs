/*
 * Builds a subject from a JSON object, reading its textBooks array into BookInfo entries and then
 * its teaches array into TeachingInfo entries.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace PrepareLesson.Model
{
    public class SubjectInfo
    {
        public int id;
        public string name;
        public List<BookInfo> books = new List<BookInfo>();
        public List<TeachingInfo> teachings = new List<TeachingInfo>();

        public SubjectInfo(JObject jo)
        {
            // There is no empty-object guard here, and ids convert to plain int, so a null value
            // throws instead of becoming 0.
            id = jo["subjectId"].ToObject<int>();
            name = jo["subjectName"].ToObject<string>();
            JArray joBooks = jo["textBooks"].ToObject<JArray>();
            foreach(JToken item in joBooks)
            {
                BookInfo book = new BookInfo();
                book.id = item["textBookId"].ToObject<int>();
                book.name = item["textBook"].ToObject<string>();
                books.Add(book);
            }

            JArray joTeachings = jo["teaches"].ToObject<JArray>();
            foreach(JToken item in joTeachings)
            {
                TeachingInfo teaching = new TeachingInfo(item as JObject);
                teachings.Add(teaching);
            }
        }
    }
}
