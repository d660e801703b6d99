/*
 * Plain profile record with a domain link, name, active flag, byte-array Guid and optional
 * timestamps.
 */
using System;

namespace Data
{
	public class Profile
	{
		public int Id { get; set; }
		public int DomainId { get; set; }
		public string Name { get; set; }
		public bool IsActive { get; set; }
		public byte[] Guid { get; set; }
		/// <summary>
		/// Nullable, so a profile may have no created or updated time.
		/// </summary>
		public DateTime? Created { get; set; }
		public DateTime? Updated { get; set; }
	}
}
