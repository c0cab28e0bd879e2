/*
 * Checks rules the client jobs rely on: where AppSetting looks first, the BizSuccess rule, how
 * GradeAdminInfo reads nested JSON with nulls, ReadOrSaveByReg and form-data joining. The class
 * belongs to the LessonApi collection, so the fixture has already created the registry profiles
 * these tests read and write.
 */
using Newtonsoft.Json.Linq;
using PrepareLesson.Core;
using PrepareLesson.Managers;
using PrepareLesson.Model;
using System;
using System.Collections.Generic;
using Xunit;

namespace PrepareLesson.Tests
{
    /// <summary>
    /// 各项工作所依赖的规则
    /// </summary>
    [Collection("LessonApi")]
    public class RuleTests
    {
        [Fact]
        public void AppSettingReadsProfileBeforeConfig()
        {
            var key = ValvoroUtil.OpenDefaultSubKey();
            try
            {
                // With the profile value missing, or set to empty, Lecture_Url falls back to the
                // config value. A non-empty profile value wins and is seen at once, so the
                // property is read fresh each time.
                key.DeleteValue("Lecture", false);
                Assert.Equal("http://lecture.example", AppSetting.Lecture_Url);
                ValvoroUtil.SetProfileString("Lecture", string.Empty);
                Assert.Equal("http://lecture.example", AppSetting.Lecture_Url);
                ValvoroUtil.SetProfileString("Lecture", "http://profile.example");
                Assert.Equal("http://profile.example", AppSetting.Lecture_Url);
            }
            finally
            {
                key.DeleteValue("Lecture", false);
            }
        }

        /// <summary>
        /// BizSuccess is true only when Success is true and Code is 0. The three cases cover code
        /// 200 with success and code 0 without success, for both the generic and plain
        /// ResponseResult.
        /// </summary>
        [Theory]
        [InlineData(true, 0, true)]
        [InlineData(true, 200, false)]
        [InlineData(false, 0, false)]
        public void BizSuccessNeedsSuccessAndCodeZero(bool success, int code, bool expected)
        {
            Assert.Equal(expected, new ResponseResult<bool> { Success = success, Code = code }.BizSuccess);
            Assert.Equal(expected, new ResponseResult { Success = success, Code = code }.BizSuccess);
        }

        [Fact]
        public void GradeAdminInfoReadsClassesAndSubjects()
        {
            // In this data the first class teacher has a null classTeacherId and the second has
            // null classId, lessonId and stageId.
            var grade = new GradeAdminInfo(JObject.Parse(@"{gradeId: 7, gradeName: '七年级', classTeachers: [
                {classTeacherId: null, lessonName: '数学', classId: 3, className: '三班', lessonId: 2, stageId: '2', subjects: [
                    {subjectId: 2, subjectName: '数学', textBooks: [{textBookId: 11, textBook: '人教版'}],
                     teaches: [{classTeacherId: 5, classId: 3, className: '三班', lessonId: 2, lessonName: '数学', gradeId: 7, gradeName: '七年级'}]}]},
                {classTeacherId: 6, lessonName: null, classId: null, className: '四班', lessonId: null, stageId: null, subjects: []}]}"));

            Assert.Equal(7, grade.gradeId);
            Assert.Equal(2, grade.classTeachers.Count);
            var first = grade.classTeachers[0];
            // A JSON null for an int field becomes 0, as classTeacherId here and classId of the
            // second entry show. textBooks map to books with name, and teaches map to teachings
            // with teacher_id taken from classTeacherId 5.
            Assert.Equal(0, first.classTeacherId);
            Assert.Equal("三班", first.className);
            var subject = Assert.Single(first.subjects);
            Assert.Equal("人教版", Assert.Single(subject.books).name);
            Assert.Equal(5, Assert.Single(subject.teachings).teacher_id);
            Assert.Equal(0, grade.classTeachers[1].classId);
            Assert.Empty(grade.classTeachers[1].subjects);

            // A wholly empty object gives an empty list, but an object with a grade and no
            // classTeachers throws, and a null subjectId throws in SubjectInfo.
            Assert.Empty(new GradeAdminInfo(new JObject()).classTeachers);
            Assert.Throws<NullReferenceException>(() => new GradeAdminInfo(JObject.Parse("{gradeId: 1, gradeName: 'x'}")));
            Assert.ThrowsAny<Exception>(() => new SubjectInfo(JObject.Parse("{subjectId: null, subjectName: 'x', textBooks: [], teaches: []}")));
        }

        [Fact]
        public void ReadOrSaveByRegKeepsStoredValueAndSavesDefault()
        {
            var key = ValvoroUtil.OpenDefaultSubKey();
            try
            {
                // A missing value is saved with the default and returned. A stored "True" is
                // returned as is, and an empty value gives the default again.
                key.DeleteValue("ruleTest", false);
                Assert.Equal("false", ValvoroUtil.ReadOrSaveByReg("ruleTest", "false"));
                Assert.Equal("false", ValvoroUtil.GetProfileString("ruleTest"));
                ValvoroUtil.SetProfileString("ruleTest", "True");
                Assert.Equal("True", ValvoroUtil.ReadOrSaveByReg("ruleTest", "false"));
                ValvoroUtil.SetProfileString("ruleTest", string.Empty);
                Assert.Equal("x", ValvoroUtil.ReadOrSaveByReg("ruleTest", "x"));
            }
            finally
            {
                key.DeleteValue("ruleTest", false);
            }
        }

        [Fact]
        public void WebStyleFormDataJoinsPairsInOrder()
        {
            // Pairs are joined as key=value with & in the dictionary's enumeration order, not
            // sorted; no pairs give an empty string.
            Assert.Equal("b=2&a=1", ValvoroUtil.GetWebStyleFormData(new Dictionary<string, string> { { "b", "2" }, { "a", "1" } }));
            Assert.Equal(string.Empty, ValvoroUtil.GetWebStyleFormData(new Dictionary<string, string>()));
        }
    }
}
