/*
 * End-to-end tests of the tenant API. A class fixture starts the app once on a real loopback
 * socket, seeds a super admin with id 1 if it is missing, adds a fresh pricing plan whose id the
 * tests use, and shares one HttpClient. Register posts a multipart registration under a random
 * name and takes the password from the mail the app's MailSender recorded. Send and Login put the
 * company's Domain-Name header on every JSON request. All tests share one database, so each
 * registers its own company, asserts on the response's responseMessage, and checks stored rows
 * through InDb.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using BusinessRepository.MailServices;
using DataLayer;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Master.Super_admin;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Web.Tests
{
    // The API on Kestrel at a free port of 127.0.0.1, against the MariaDB that .ci/run starts, with a
    // plan on sale and the super admin that registration tells.
    public class ApiFixture : IDisposable
    {
        public WebApplicationFactory<Program> Factory { get; } = new WebApplicationFactory<Program>();
        public HttpClient Client { get; }
        public int PlanId { get; }

        public ApiFixture()
        {
            // Port 0 lets the system pick a free port; with UseKestrel, StartServer listens on a
            // real socket instead of the in-memory test server.
            Factory.UseKestrel(o => o.Listen(IPAddress.Loopback, 0));
            Factory.StartServer();
            Client = Factory.CreateClient();
            PlanId = InDb(db =>
            {
                // Added only when missing, so repeated runs against the same database do not
                // insert a second id 1.
                if (!db.superadmin.Any(s => s.id == 1))
                    db.superadmin.Add(new superadmins { id = 1 });
                // A new plan on every fixture start; SaveChanges fills plan_id, which becomes
                // PlanId.
                var plan = new pricing_plans { plan_name = "Test plan", currency = "USD", amount_month = 10, amount_year = 100, drivers = 5, fleet_manager = 1, service_manager = 1, vehicle = 5 };
                db.pricing_plans.Add(plan);
                db.SaveChanges();
                return plan.plan_id;
            });
        }

        public T InDb<T>(Func<TruckDbContext, T> work)
        {
            // The scope, and the context with it, lives only for the call, so work reads what it
            // needs before returning, as the tests do with tuples and bools.
            using var scope = Factory.Services.CreateScope();
            return work(scope.ServiceProvider.GetRequiredService<TruckDbContext>());
        }

        // Registers a new company, on the plan on sale unless another is given, and gives back its domain, the
        // contact's e-mail and the mailed password.
        public async Task<(string Domain, string Email, string Password, JsonElement Answer)> Register(int? planId = null)
        {
            // "wt" plus the first 12 hex digits of a GUID, 14 characters, used as both the company
            // and the domain name.
            var name = "wt" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var email = "contact@" + name + ".test";
            var form = new MultipartFormDataContent
            {
                { new StringContent(name), "company_name" }, { new StringContent(name), "domain_name" },
                { new StringContent("office@" + name + ".test"), "company_email" }, { new StringContent("5550100"), "company_phone" },
                { new StringContent("1 Main Road"), "address" }, { new StringContent("Ann"), "contact_person_name" },
                { new StringContent(email), "contact_person_email" }, { new StringContent("5550101"), "contact_person_phone" },
                { new StringContent((planId ?? PlanId).ToString()), "PlanId" }, { new StringContent("1"), "Plan_month" }
            };
            var answer = await Client.PostAsync("/customer_registration", form);
            var body = JsonDocument.Parse(await answer.Content.ReadAsStringAsync()).RootElement;
            // The last mail sent to the contact; when none was sent, for example after a refused
            // plan, the password is null.
            var mail = Factory.Services.GetRequiredService<MailSender>().Sent.LastOrDefault(m => m.To == email);
            // Single throws unless the body has exactly one line starting with "Password: ".
            var password = mail?.Body.Split('\n').Single(l => l.StartsWith("Password: ")).Substring("Password: ".Length);
            return (name, email, password, body);
        }

        public Task<HttpResponseMessage> Send(HttpMethod method, string path, string domain, object body)
        {
            // Every request, the login included, carries a JSON body.
            var request = new HttpRequestMessage(method, path) { Content = JsonContent.Create(body) };
            request.Headers.Add("Domain-Name", domain);
            return Client.SendAsync(request);
        }

        public Task<HttpResponseMessage> Login(string domain, string email, string password)
        {
            return Send(HttpMethod.Post, "/login", domain, new { email, password });
        }

        public void Dispose()
        {
            Client.Dispose();
            Factory.Dispose();
        }
    }

    public class ApiTests : IClassFixture<ApiFixture>
    {
        private readonly ApiFixture _api;

        public ApiTests(ApiFixture api)
        {
            _api = api;
        }

        private static async Task<JsonElement> Json(HttpResponseMessage answer)
        {
            return JsonDocument.Parse(await answer.Content.ReadAsStringAsync()).RootElement;
        }

        private static string Message(JsonElement body)
        {
            // Reads response.responseMessage and throws if either property is missing.
            return body.GetProperty("response").GetProperty("responseMessage").GetString();
        }

        [Fact]
        public async Task RegisterCompany_StoresCompanyAndPlanAndMailsPassword()
        {
            var (domain, email, password, answer) = await _api.Register();

            Assert.Equal("Tenant created successfully.", Message(answer));
            Assert.False(answer.GetProperty("data").GetProperty("currentCompany").TryGetProperty("password", out _));
            Assert.NotNull(password);
            var (status, connection, planMonths) = _api.InDb(db =>
            {
                var company = db.company.Single(c => c.domain_name == domain + ".mom");
                var plan = db.company_plans.Single(p => p.company_id == company.id);
                return (company.status, company.connection_string, (plan.expired_date - plan.subscribed_date).Days);
            });
            Assert.Equal(Status.Approved, status);
            Assert.Contains("Server=127.0.0.1", connection);
            Assert.InRange(planMonths, 28, 31);
        }

        [Fact]
        public async Task RegisterCompany_RefusesAnUnknownPlanBeforeStoringTheCompany()
        {
            // Adding 1000000 to the fixture's plan id gives a plan that does not exist; the
            // refusal comes before any company row is written.
            var (domain, _, _, answer) = await _api.Register(_api.PlanId + 1000000);

            Assert.Equal("Invalid plan.", Message(answer));
            Assert.False(_api.InDb(db => db.company.Any(c => c.domain_name == domain + ".mom")));
        }

        [Fact]
        public async Task Login_ReturnsTokenUserCompanyAndPlan_AndRefusesWrongPassword()
        {
            var (domain, email, password, _) = await _api.Register();

            var answer = await _api.Login(domain, email, password);
            var data = (await Json(answer)).GetProperty("data");
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            // A token of three dot-separated parts, the shape of a JWT.
            Assert.Equal(3, data.GetProperty("token").GetString().Split('.').Length);
            Assert.Equal(email, data.GetProperty("user").GetProperty("email").GetString());
            Assert.Equal(domain, data.GetProperty("companyinfo").GetProperty("company_name").GetString());
            Assert.Equal("Test plan", data.GetProperty("planinfo").GetProperty("planName").GetString());

            // Appending "x" makes the password wrong, which gives 400 with the
            // incorrect-credentials message.
            var wrong = await _api.Login(domain, email, password + "x");
            Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
            Assert.Equal("Username/Password is Incorrect.", Message(await Json(wrong)));
        }

        [Fact]
        public async Task Login_RefusesDeletedCompany()
        {
            var (domain, email, password, _) = await _api.Register();
            // Marks the company deleted straight in the database, without going through the API;
            // login then answers 404.
            _api.InDb(db => db.company.Where(c => c.domain_name == domain + ".mom").ExecuteUpdate(s => s.SetProperty(c => c.status, Status.Delete)));

            var answer = await _api.Login(domain, email, password);

            Assert.Equal(HttpStatusCode.NotFound, answer.StatusCode);
            Assert.Equal("Company is inactive.", Message(await Json(answer)));
        }

        [Fact]
        public async Task UpdateTermCondition_SetsTheFleetManagersFlag()
        {
            var (domain, email, password, _) = await _api.Register();
            var user = (await Json(await _api.Login(domain, email, password))).GetProperty("data").GetProperty("user");
            Assert.False(user.GetProperty("term_condition").GetBoolean());

            // fleet_id is the logged-in user's id and role_id that user's roles value; a second
            // login shows the flag stored as true.
            var answer = await _api.Send(HttpMethod.Put, "/update_termcondition_fleetmanager", domain,
                new { fleet_id = user.GetProperty("id").GetInt32(), role_id = user.GetProperty("roles").GetInt32(), term_condition = true });

            Assert.Equal("Term condition updated successfully.", Message(await Json(answer)));
            var after = (await Json(await _api.Login(domain, email, password))).GetProperty("data").GetProperty("user");
            Assert.True(after.GetProperty("term_condition").GetBoolean());
        }

        [Fact]
        public async Task ResetPassword_ReplacesThePassword()
        {
            var (domain, email, password, _) = await _api.Register();

            // Confirm matches new, and "Fresh@123" then logs in while the old password is refused.
            var answer = await _api.Send(HttpMethod.Post, "/reset_password", domain,
                new { email, old_password = password, new_password = "Fresh@123", confirm_password = "Fresh@123" });

            Assert.Equal("Password reset successfully.", Message(await Json(answer)));
            Assert.Equal(HttpStatusCode.OK, (await _api.Login(domain, email, "Fresh@123")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await _api.Login(domain, email, password)).StatusCode);
        }

        [Fact]
        public async Task ResetPassword_RefusesBadPatternSamePasswordAndUnknownEmail()
        {
            var (domain, email, password, _) = await _api.Register();
            // Asserts each reset is refused with 400 and returns its message.
            async Task<string> Reset(string mail, string old, string fresh)
            {
                var answer = await _api.Send(HttpMethod.Post, "/reset_password", domain,
                    new { email = mail, old_password = old, new_password = fresh, confirm_password = fresh });
                Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
                return Message(await Json(answer));
            }

            // All three resets fail: a password with no capital or symbol, the same password, and
            // an unknown email; the original password still logs in afterwards.
            Assert.StartsWith("New password must contain", await Reset(email, password, "alllowercase1"));
            Assert.Equal("New password cannot be the same as the old password.", await Reset(email, password, password));
            Assert.Equal("Valid/invalid email-id.", await Reset("nobody@" + domain + ".test", password, "Fresh@123"));
            Assert.Equal(HttpStatusCode.OK, (await _api.Login(domain, email, password)).StatusCode);
        }
    }
}
