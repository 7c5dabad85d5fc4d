/*
 * Company sign-up helpers for authenticationController. They check a domain against the master
 * company table, make a random password that is mailed with the sign-in details to the contact
 * person, record the bought plan from now, and build the company's own database seeded with its
 * contact person. The constructor keeps the master context, the factory that opens per-company
 * contexts from a connection string, the mailer and two configuration values. Building the company
 * database looks the company up by name in the master database, so that row, with its connection
 * string and password, must be saved there first.
 */
using System.Security.Cryptography;
using BusinessRepository.IServices.IData;
using BusinessRepository.MailServices;
using Controller.Hubs;
using DataLayer;
using DataLayer.Data;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enums;
using DataLayer.Models.Response;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace Controller.Controllers.Authentication
{
    // The part of authenticationController that src/ lacks: the constructor, the fields the actions
    // use and the helpers they call.
    public partial class authenticationController
    {
        private readonly TruckDbContext _truckDbContext;
        private readonly ChildDbContextFactory _childDbContextFactory;
        private readonly AuthUtils _authUtils;
        private readonly ILogger<authenticationController> _logger;
        private readonly IHubContext<NotificationHub> _hubContext;
        private readonly MailSender _mailSender;
        private readonly string baseUrl;
        private readonly string _subDatabaseServer;

        public authenticationController(TruckDbContext truckDbContext, ChildDbContextFactory childDbContextFactory, AuthUtils authUtils,
            ILogger<authenticationController> logger, IHubContext<NotificationHub> hubContext, MailSender mailSender, IConfiguration configuration)
        {
            _truckDbContext = truckDbContext;
            _childDbContextFactory = childDbContextFactory;
            _authUtils = authUtils;
            _logger = logger;
            _hubContext = hubContext;
            _mailSender = mailSender;
            // The configuration indexer gives null for an absent key, and neither value is checked
            // here.
            baseUrl = configuration["BaseUrl"];
            _subDatabaseServer = configuration["SubDatabase:Server"];
        }

        // 200 when a company holds the domain (the header value plus ".mom"), else 400.
        private async Task<IActionResult> CheckDomain(string domainName)
        {
            var response = new ApiResponses<object>();
            // A header value of "acme" is matched as "acme.mom"; an empty value is matched as
            // ".mom".
            var domain = domainName + ".mom";
            if (!await _truckDbContext.company.AnyAsync(c => c.domain_name == domain))
            {
                response.Response = new ResponseInfo { ResponseCode = "400", ResponseMessage = "Domain name is not found." };
                return BadRequest(response);
            }
            response.Response = new ResponseInfo { ResponseCode = "200", ResponseMessage = "Domain name is found." };
            return Ok(response);
        }

        // A password of 10 characters that the reset_password pattern takes: one each of upper case,
        // lower case, digit and special character, the rest from all four, in random order.
        private string GenerateRandomPassword()
        {
            // The pools leave out I, O, l, 0 and 1. Together they hold 24 + 25 + 8 + 8 = 65
            // characters.
            const string upper = "ABCDEFGHJKLMNPQRSTUVWXYZ", lower = "abcdefghijkmnopqrstuvwxyz", digits = "23456789", special = "@$!%*?&#";
            var all = upper + lower + digits + special;
            var chars = new List<char>
            {
                upper[RandomNumberGenerator.GetInt32(upper.Length)],
                lower[RandomNumberGenerator.GetInt32(lower.Length)],
                digits[RandomNumberGenerator.GetInt32(digits.Length)],
                special[RandomNumberGenerator.GetInt32(special.Length)]
            };
            // Four characters are fixed above, one per class, so six more are drawn from the
            // 65-character pool.
            while (chars.Count < 10)
                chars.Add(all[RandomNumberGenerator.GetInt32(all.Length)]);
            // Each character gets a random sort key, which shuffles the list so the four
            // guaranteed classes do not sit in the first four places.
            return new string(chars.OrderBy(_ => RandomNumberGenerator.GetInt32(int.MaxValue)).ToArray());
        }

        // Mails the contact person the sign-in details of the new company.
        private void confirm_Mail(string company_name, string company_email, string contact_person_name, string contact_person_email, string password, string domain_name)
        {
            var body = $"Dear {contact_person_name},\n\n{company_name} ({company_email}) is registered.\n"
                + $"Domain: {domain_name}\nE-mail: {contact_person_email}\nPassword: {password}\n";
            // For a company named "Acme" the subject reads "Acme: your account".
            _mailSender.Send(contact_person_email, $"{company_name}: your account", body);
        }

        // Records the plan a company bought, from now for plan_month months.
        private async Task company_plans(TruckDbContext truckDbContext, int company_id, int plan_id, int plan_month, int? drivers, int? fleet_manager, int? service_manager, int? vehicle)
        {
            // One timestamp serves both dates, so the expiry is exactly plan_month months after
            // the subscription. AddMonths clamps the day, so 31 January plus one month ends on the
            // last day of February.
            var now = DateTime.UtcNow;
            truckDbContext.company_plans.Add(new DataLayer.Models.Master.Plans.company_plans
            {
                company_id = company_id,
                plan_id = plan_id,
                subscribed_date = now,
                expired_date = now.AddMonths(plan_month),
                plan_type = plan_month,
                drivers = drivers,
                fleet_manager = fleet_manager,
                service_manager = service_manager,
                vehicle = vehicle
            });
            // This saves every pending change of the context passed in, not only the new plan row.
            await truckDbContext.SaveChangesAsync();
        }

        // Makes the company's own database from the child model and enters its contact person as the
        // first user (role 1), with the company's password.
        private async Task CreateSubDatabase(string company_name)
        {
            // FirstAsync throws when no company has this name, and with duplicate names it takes
            // whichever row the query returns first.
            var company = await _truckDbContext.company.FirstAsync(c => c.company_name == company_name);
            using var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);
            // This creates the database and the ChildDbContext tables when the database is absent.
            // A database that already has tables is left as it is.
            await childDbContext.Database.EnsureCreatedAsync();
            // The first user takes the company's stored password value as its password_hash, role
            // 1 and status Create.
            childDbContext.user_creations.Add(new user_creation
            {
                firstname = company.contact_person_name,
                email = company.contact_person_email,
                phone = company.contact_person_phone,
                password_hash = company.password,
                roles = 1,
                status = Status.Create
            });
            await childDbContext.SaveChangesAsync();
        }
    }
}
