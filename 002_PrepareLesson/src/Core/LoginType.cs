/*
 * Lists the two login kinds the code distinguishes: Password and Ticket.
 */
namespace PrepareLesson.Core
{
    public enum LoginType
    {
        Password,
        Ticket
    }
}
