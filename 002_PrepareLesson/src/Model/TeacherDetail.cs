namespace PrepareLesson.Model
{
    /// <summary>
    /// Holds teacher profile fields read as strings; Face is the avatar.
    /// </summary>
    public class TeacherDetail
    {
        /// <summary>
        /// 教师id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Fullname { get; set; }
        /// <summary>
        /// 学科网id
        /// </summary>
        public string XkwId { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string Face { get; set; }
    }
}
