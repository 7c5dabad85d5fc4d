using System.ComponentModel.DataAnnotations;

namespace DataLayer.Models.Child.Mob_Notification
{
    // A notification to a user, kept in the master database.
    public class Notification_Creation
    {
        [Key]
        public int notification_id { get; set; }
        public int? from_user { get; set; }
        public int to_user { get; set; }
        public string notif_message { get; set; }
        public bool is_read { get; set; }
        public int status { get; set; }
        public DateTime notif_date { get; set; }
    }
}

namespace DataLayer.Models.Child.User
{
    // A user of one company, in the company's own database.
    public class user_creation
    {
        [Key]
        public int user_id { get; set; }
        public string firstname { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string password_hash { get; set; }
        public string profile_Image { get; set; }
        public int roles { get; set; }
        public bool term_condition { get; set; }
        public int status { get; set; }
        public string forget_otp { get; set; }
        public DateTime? otp_expiration { get; set; }
        public DateTime? updated_at { get; set; }
    }

    // Which role a user has.
    public class Roles_By_User
    {
        public int id { get; set; }
        public int user_id { get; set; }
        public int role_id { get; set; }
    }

    // A role by id and name.
    public class user_Role
    {
        [Key]
        public int role_id { get; set; }
        public string role_name { get; set; }
    }
}

namespace DataLayer.Models.Enums
{
    // The status values stored in the int status columns.
    public static class Status
    {
        public const int Create = 1;
        public const int Approved = 2;
        public const int Delete = 3;
    }
}
