/*
 * Builds a class-teaching record from a JSON object and parses its nested subjects into
 * SubjectInfo instances. The parameterless constructor leaves every property at its default and
 * the subject list empty.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace PrepareLesson.Model
{
    public class ClassTeacher
    {
        public int classTeacherId { get; set; }
        public string lessonName { get; set; }
        public int classId { get; set; }
        public string className { get; set; }
        public int lessonId { get; set; }
        public string stageId { get; set; }
        public List<SubjectInfo> subjects { get; set; } = new List<SubjectInfo>();

        public ClassTeacher()
        {
        
        }

        public ClassTeacher(JObject jo)
        {
            // An object with no properties leaves every field at its default.
            if(jo.HasValues)
            {
                // The nullable conversion turns a JSON null into 0 instead of throwing.
                classTeacherId = jo["classTeacherId"].ToObject<int?>() ?? default;
                lessonName = jo["lessonName"].ToObject<string>();
                classId = jo["classId"].ToObject<int?>() ?? default;
                className = jo["className"].ToObject<string>();
                lessonId = jo["lessonId"].ToObject<int?>() ?? default;
                stageId = jo["stageId"].ToObject<string>();
                // An empty subjects array is skipped, and each element must be a JSON object for
                // the cast to succeed.
                if (jo["subjects"].HasValues)
                {
                    JArray joSubjects = jo["subjects"].ToObject<JArray>();
                    foreach (JToken item in joSubjects)
                    {
                        SubjectInfo subject = new SubjectInfo((JObject)item);
                        subjects.Add(subject);
                    }
                }
            }
        }


    }
}
