/*
 * Builds a grade record from a JSON object and turns each entry of its classTeachers array into a
 * ClassTeacher, which parses its own subjects in turn. An object with no properties leaves gradeId
 * at 0, gradeName null and the list empty.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace PrepareLesson.Model
{
    public class GradeAdminInfo
    {
        public int gradeId { get; set; }
        public string gradeName { get; set; }
        public List<ClassTeacher> classTeachers { get; set; } = new List<ClassTeacher>();

        public GradeAdminInfo(JObject jo)
        {
            if(jo.HasValues)
            {
                // A JSON null gradeId becomes 0.
                gradeId = jo["gradeId"].ToObject<int?>() ?? default;
                gradeName = jo["gradeName"].ToObject<string>();

                if(jo["classTeachers"].HasValues)
                {
                    JArray classTeacherJArr = jo["classTeachers"].ToObject<JArray>();
                    foreach(JToken item in classTeacherJArr)
                    {
                        ClassTeacher classTeacher = new ClassTeacher((JObject)item);
                        classTeachers.Add(classTeacher);
                    }
                }
            }
        }
    }
}
