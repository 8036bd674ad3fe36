/*
 * Request body holding a new password, set only through the constructor.
 */
namespace TalvoTia.Dto
{
	public class DtoNewPassword
	{
		public string new_password { get; set; }
		public DtoNewPassword(string new_password)
		{
			this.new_password = new_password;
		}
	}
}
