using System;

namespace Data
{
    /// <summary>
    /// A domain read from the directory, with its policy values and the server and account used
    /// to reach it. Passwords are held encrypted (sEncryption).
    /// </summary>
    public class Domain
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DistinguishedName { get; set; }
        public string DefaultPassword { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public int LockOutDuration { get; set; }
        public int LockOutObservationWindow { get; set; }
        public int LockOutThreshold { get; set; }
        public int? MinPwdAge { get; set; }
        public int? MaxPwdAge { get; set; }
        public int MinPwdLength { get; set; }
        public byte[] ObjectGuid { get; set; }
        public byte[] ObjectSid { get; set; }
        public int Port { get; set; }
        public bool UseSSL { get; set; }
        public string PreferredServer { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
