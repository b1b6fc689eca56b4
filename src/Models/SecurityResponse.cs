/*
 * Outcome of a security call: a flag, false by default, and a message.
 */
namespace MyApp.Models
{
    public class SecurityResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
