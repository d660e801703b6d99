/*
 * Plain data row for one organizational unit of a domain; the class holds its names, DN, GUID
 * bytes, child count, flags and optional dates, with no behaviour.
 */
using System;

namespace Data
{
    public class OU
    {
        public int DomainId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string OU1 { get; set; }
        public string DistinguishedName { get; set; }
        public string Description { get; set; }
        public string ManagedBy { get; set; }
        /// <summary>
        /// Byte arrays compare by reference, so dictionaries keyed by these bytes need
        /// cByteComparer to match by content.
        /// </summary>
        public byte[] ObjectGuid { get; set; }
        public int Children { get; set; }
        public bool IsActive { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }
    }
}
