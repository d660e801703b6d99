/*
 * Base row with an integer Id and a Clone that makes a shallow copy.
 */
namespace Data
{
	public class BaseRow
	{
		public int Id { get; set; }

		public User Clone()
		{
			return (User)this.MemberwiseClone();
		}
	}
}
