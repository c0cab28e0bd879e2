/*
 * Holds a user's name, id and type, each as a string.
 */
namespace PrepareLesson.Model
{
    public class LoginVerifyResult
    {
        public string UserName { get; set; }

        public string UserId { get; set; }

        public string UserType { get; set; }
    }
}
