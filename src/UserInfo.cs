namespace HealthMonitor
{
    /// <summary>
    /// Plain data record for a row of the UserInfo table; Password holds the stored hash.
    /// </summary>
    public class UserInfo
    {
        public int ID { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string UserType { get; set; }
    }
}
