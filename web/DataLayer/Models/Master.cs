using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataLayer.Models.Master.Company
{
    // A registered company (tenant) in the master database.
    public class company
    {
        public int id { get; set; }
        public string company_refid { get; set; }
        public string domain_name { get; set; }
        public string company_name { get; set; }
        public string company_email { get; set; }
        public string company_phone { get; set; }
        public string address { get; set; }
        public string contact_person_name { get; set; }
        public string contact_person_email { get; set; }
        public string contact_person_phone { get; set; }
        public string password { get; set; }
        public int status { get; set; }
        public string company_image_Path { get; set; }
        public int created_by { get; set; }
        public DateTime created_at { get; set; }
        public string connection_string { get; set; }
    }
}

namespace DataLayer.Models.Master.Plans
{
    // The plan a company bought: its dates and the head counts it allows.
    public class company_plans
    {
        public int id { get; set; }
        public int company_id { get; set; }
        public int plan_id { get; set; }
        public DateTime subscribed_date { get; set; }
        public DateTime expired_date { get; set; }
        // the months bought (company_plans helper of authenticationController)
        public int plan_type { get; set; }
        public int? drivers { get; set; }
        public int? fleet_manager { get; set; }
        public int? service_manager { get; set; }
        public int? vehicle { get; set; }

        // 1 (shown as Red) when the plan ends within a week, else 0 (Blue).
        public int GetFlagColor()
        {
            return expired_date < DateTime.UtcNow.AddDays(7) ? 1 : 0;
        }
    }

    // A plan on sale.
    public class pricing_plans
    {
        [Key]
        public int plan_id { get; set; }
        public string plan_name { get; set; }
        public string plan_description { get; set; }
        [Column(TypeName = "decimal(18,2)")]
        public decimal? amount_month { get; set; }
        [Column(TypeName = "decimal(18,2)")]
        public decimal? amount_year { get; set; }
        public string currency { get; set; }
        public int? drivers { get; set; }
        public int? fleet_manager { get; set; }
        public int? service_manager { get; set; }
        public int? vehicle { get; set; }
    }
}

namespace DataLayer.Models.Master.Super_admin
{
    // The super admin, told of each new company.
    public class superadmins
    {
        public int id { get; set; }
    }
}
