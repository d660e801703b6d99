namespace Data
{
    /// <summary>
    /// Settings entity.
    /// </summary>
    public class Setting
	{
		public Setting()
		{
			// New settings show the main screen help by default.
			ShowMainScreenHelp = true;
			// Zero is the default initial profile until one is chosen.
			InitialProfile = 0;
		}

		/// <summary>
		/// Gets or sets database id.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets domain controller name.
		/// </summary>
		public string DomainController { get; set; }

		public bool ShowMainScreenHelp { get; set; }

		public int InitialProfile { get; set; }
	}
}
