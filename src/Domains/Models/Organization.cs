/*
 * Row type that sqlite-net maps to an Organization table, where each public property becomes a
 * column.
 */
using System;
using SQLite;

namespace Beltetro.Domains.Models
{
    public class Organization
    {
        /// <summary>
        /// ID is the text primary key, so two rows cannot share an ID.
        /// </summary>
        [PrimaryKey] // Unique
        public string ID { get; set; }
        public int OrgSID { get; set; }
        public string DataName { get; set; }
        public int CompanyID { get; set; }
        public string OrganizationCode { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ConnectionString { get; set; }
        public DateTime DatCreated { get; set; }
        public int StatusSID { get; set; }
        public DateTime DateModified { get; set; }
    }
}
