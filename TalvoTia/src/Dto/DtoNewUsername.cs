/*
 * Request body carrying a new username, which must be passed to the constructor.
 */
using Newtonsoft.Json;

namespace TalvoTia.Dto
{
    public class DtoNewUsername
    {
        public string new_username { get; set; }
        public DtoNewUsername(string new_username)
        {
            this.new_username = new_username;
        }
    }
}
