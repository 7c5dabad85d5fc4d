namespace DataLayer.Models.Request.Super_admin
{
    public class resetpasswordrequest
    {
        public string email { get; set; }
        public string old_password { get; set; }
        public string new_password { get; set; }
        public string confirm_password { get; set; }
    }
}

namespace DataLayer.Models.Request.Course_Admin
{
    public class UpdateTermConditionRequestfleet
    {
        public int fleet_id { get; set; }
        public int role_id { get; set; }
        public bool term_condition { get; set; }
    }
}

namespace DataLayer.Models.Request.Company
{
    public class company_login_request
    {
        public string email { get; set; }
        public string password { get; set; }
    }
}

namespace DataLayer.Models.Request.User.Sign_up
{
    public class company_registration_model
    {
        public string company_name { get; set; }
        public string domain_name { get; set; }
        public string company_email { get; set; }
        public string company_phone { get; set; }
        public string address { get; set; }
        public string contact_person_name { get; set; }
        public string contact_person_email { get; set; }
        public string contact_person_phone { get; set; }
        public IFormFile company_image { get; set; }
        public int PlanId { get; set; }
        public int Plan_month { get; set; }
    }
}
