/*
 * Plain share record holding a named path on a computer, linked to a profile and a domain, with an
 * integer rights value and an enabled flag.
 */
namespace Data
{
    /// <summary>
    /// Shares entity.
    /// </summary>
    public class Share
	{
		public int Id { get; set; }

		public int ProfileId { get; set; }

		public string Name { get; set; }

		public string Path { get; set; }

		public string ComputerName { get; set; }

		public int Rights { get; set; }

		public bool IsEnabled { get; set; }

		public int DomainId { get; set; }

		public string FolderPath { get; set; }
	}
}
