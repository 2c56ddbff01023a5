using SQLite;

namespace Beltetro.Data
{
    /// <summary>
    /// A saved login profile: server address, user name and password.
    /// </summary>
    public class ObririoLogin
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Server { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        [Ignore]
        public string DisplayName => Username + " @ " + Server;
    }
}
