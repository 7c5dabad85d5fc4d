/*
 * Handles a tenant login. It reads the Domain-Name header, checks it through CheckDomain and finds
 * the company row in the shared _truckDbContext. It stops when the company is deleted or its first
 * plan has expired. It then opens that company's own database from company.connection_string,
 * checks the user's BCrypt password and role, and issues a JWT through _authUtils. On success it
 * returns one ApiResponses envelope holding the token and the user, company and plan details. Any
 * exception is logged and turned into a 500 response.
 */
using DataLayer;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enums;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Response;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using BCrypt.Net;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Controller.Controllers.Authentication
{
    public partial class authenticationController : ControllerBase
    {
        /// <summary>
        /// Authenticate the Domain,Database and user on the basis of username and password.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [HttpPost("login")]
        public async Task<IActionResult> Login([FromBody] company_login_request request)
        {
            // All branches share this envelope. Response carries the code and message for each
            // outcome, and Data is filled only on the success path.
            var response = new ApiResponses<dynamic>();
            // Exceptions thrown by queries on either database context land in the catch below,
            // which logs them and answers with 500.
            try
            {
                //Check Domain
                var domainName = Request.Headers["Domain-Name"].FirstOrDefault();
                // A missing header and an empty header are treated the same way. Both return 400
                // before any database work is done.
                if (string.IsNullOrEmpty(domainName))
                {
                    response.Response = new ResponseInfo { ResponseCode = "400", ResponseMessage = "Domain name is required in headers." };
                    return BadRequest(response);
                }
                else if (domainName == "landing")
                {
                    // The value "landing" is refused here as not found, before CheckDomain ever
                    // sees it.
                    response.Response = new ResponseInfo { ResponseCode = "400", ResponseMessage = "Domain name is not found." };
                    return BadRequest(response);
                }
                // The result of CheckDomain is read as an ObjectResult. Only status 200 lets the
                // login continue; otherwise that result is returned to the caller unchanged.
                var checkDomain = await CheckDomain(domainName) as ObjectResult;
                // If CheckDomain failed, return that response
                if (checkDomain == null || checkDomain.StatusCode != 200)
                    return checkDomain;

                //Get CompanyName
                var companyname = domainName + ".mom";

                //Get Database using companyname
                var company = await _truckDbContext.company.FirstOrDefaultAsync(c => c.domain_name == companyname);
                // The company is matched on domain_name equal to the header plus ".mom". For
                // example, the header "acme" looks up "acme.mom", and no matching row gives 404.
                if (company == null)
                {
                    response.Response = new ResponseInfo { ResponseCode = "404", ResponseMessage = "Company not found." };
                    return NotFound(response);
                }
                //Get Status CompanyName
                var statuscompany = await _truckDbContext.company.FirstOrDefaultAsync(c => c.domain_name == companyname && c.status == (int)DataLayer.Models.Enums.Status.Delete);
                // A second query looks for the same domain with the Delete status. If such a row
                // exists, login is blocked with 404 and an inactive message, even though the
                // lookup above found a company.
                if (statuscompany != null)
                {
                    response.Response = new ResponseInfo { ResponseCode = "404", ResponseMessage = "Company is inactive." };
                    return NotFound(response);
                }


                //Get Plan for the Company
                var plan = await _truckDbContext.company_plans
                                      .Where(cp => cp.company_id == company.id)
                                      .Select(cp => new
                                      {
                                          PlanName = _truckDbContext.pricing_plans.Where(pp => pp.plan_id == cp.plan_id).Select(pp => pp.plan_name).FirstOrDefault() ?? "Unknown Plan",
                                          PlanDescription = _truckDbContext.pricing_plans.Where(pp => pp.plan_id == cp.plan_id).Select(pp => pp.plan_description).FirstOrDefault() ?? "No description",
                                          AmountPerMonth = _truckDbContext.pricing_plans.Where(pp => pp.plan_id == cp.plan_id).Select(pp => (decimal?)pp.amount_month).FirstOrDefault(),
                                          AmountPerYear = _truckDbContext.pricing_plans.Where(pp => pp.plan_id == cp.plan_id).Select(pp => (decimal?)pp.amount_year).FirstOrDefault(),
                                          Currency = _truckDbContext.pricing_plans.Where(pp => pp.plan_id == cp.plan_id).Select(pp => pp.currency).FirstOrDefault() ?? "USD",
                                          SubscribedDate = cp.subscribed_date,
                                          ExpiredDate = cp.expired_date,
                                          PlanType = cp.plan_type,
                                          FlagColor = cp.GetFlagColor(),
                                          drivers = _truckDbContext.pricing_plans.Where(pp => pp.plan_id == cp.plan_id).Select(pp => pp.drivers).FirstOrDefault() ?? 0,
                                          fleet_manager = _truckDbContext.pricing_plans.Where(pp => pp.plan_id == cp.plan_id).Select(pp => pp.fleet_manager).FirstOrDefault() ?? 0,
                                          service_manager = _truckDbContext.pricing_plans.Where(pp => pp.plan_id == cp.plan_id).Select(pp => pp.service_manager).FirstOrDefault() ?? 0,
                                          vehicle = _truckDbContext.pricing_plans.Where(pp => pp.plan_id == cp.plan_id).Select(pp => pp.vehicle).FirstOrDefault() ?? 0,
                                          driver_companyplan = cp.drivers,
                                          fleetmanager_companyplan = cp.fleet_manager,
                                          servicemanager_companyplan = cp.service_manager,
                                          vehicle_companyplan = cp.vehicle
                                      })
                                      .FirstOrDefaultAsync();

                //Check Expired date
                if (plan.ExpiredDate < DateTime.UtcNow)
                {
                    // Reached when the first company_plans row for this company has an ExpiredDate
                    // earlier than DateTime.UtcNow. The message text is sent to the client as
                    // written, with HTTP 403.
                    response.Response = new ResponseInfo { ResponseCode = "403", ResponseMessage = "If the company's subscription has expired, the user will not be able to log in, and a response indicating the expiration will be returned to prevent access." };
                    return StatusCode(403, response);
                }


                //Get User Credentials
                using var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

                // The using declaration disposes this per-company context when the method returns.
                // Only rows whose status equals Status.Create can match, and the email must be
                // equal to the request value.
                var user = await childDbContext.user_creations
                                          .Where(u => u.email == request.email && u.status == (int)DataLayer.Models.Enums.Status.Create)
                                          .FirstOrDefaultAsync();

                // BCrypt.Verify hashes the supplied password with the salt stored inside
                // password_hash and compares the results. An unknown email and a wrong password
                // both produce the same 400 message, so the response does not say which one
                // failed.
                if (user == null || !BCrypt.Net.BCrypt.Verify(request.password, user.password_hash))
                {
                    // This message is the only place the response reports bad credentials. The
                    // role check below runs only after the password has been verified.
                    response.Response = new ResponseInfo { ResponseCode = "400", ResponseMessage = "Username/Password is Incorrect." };
                    return BadRequest(response);
                }

                //Get Roles name from role id
                var rolesByUser = await childDbContext.Roles_By_Users
            .Where(ru => ru.user_id == user.user_id)
            .Join(
                childDbContext.user_Roles,
                ru => ru.role_id,
                r => r.role_id,
                (ru, r) => new { r.role_name, r.role_id })
            .OrderByDescending(x => x.role_id == 2)
            .FirstOrDefaultAsync();

                //Check whether a User is Superadmin or not
                if (rolesByUser != null && rolesByUser.role_id == 2)
                {
                    // Only the first joined role row is checked. The query orders role id 2
                    // first, so a user holding that role among several is always refused.
                    response.Response = new ResponseInfo { ResponseCode = "403", ResponseMessage = "User is not authorized to log in." };
                    return NotFound(response);
                }
                // The token is built only after every check above has passed. It receives the user
                // row from the company database and the company row from the shared database.
                var token = _authUtils.GenerateJwtToken(user, company);

                // On success Errors is set to an empty string instead of being left unset, so the
                // success envelope always carries that field.
                response.Response = new ResponseInfo { ResponseCode = "200", ResponseMessage = "Login successful.", Errors = "" };

                // profileimage and companyimage get baseUrl prepended only when a stored path
                // exists; otherwise they are null. role is the name from the joined role row and
                // is null when the user has no role rows. roles is copied from the user record
                // itself. Both plan dates are formatted as MM-dd-yyyy, so month and day come
                // first. FlagColor becomes "Red" only for the value 1 and "Blue" for any other
                // value. The *_companyplan fields come from company_plans, while the plain counts
                // come from pricing_plans and default to 0.
                response.Data = new
                {
                    token = token,
                    user = new
                    {
                        id = user.user_id,
                        userid = user.user_id,
                        fname = user.firstname,
                        email = user.email,
                        profileimage = string.IsNullOrEmpty(user.profile_Image) ? null : baseUrl + user.profile_Image,
                        phone = user.phone,
                        role = rolesByUser?.role_name,
                        roles = user.roles,
                        term_condition = user.term_condition
                    },
                    companyinfo = new
                    {
                        company_name = company.company_name,
                        company_email = company.company_email,
                        company_phone = company.company_phone,
                        address = company.address,
                        contact_person_name = company.contact_person_name,
                        contact_person_email = company.contact_person_email,
                        contact_person_phone = company.contact_person_phone,
                        companyimage = string.IsNullOrEmpty(company.company_image_Path) ? null : baseUrl + company.company_image_Path,
                        status = company.status
                    },
                    planinfo = new
                    {
                        PlanName = plan.PlanName,
                        PlanDescription = plan.PlanDescription,
                        AmountPerMonth = plan.AmountPerMonth,
                        AmountPerYear = plan.AmountPerYear,
                        Currency = plan.Currency,
                        SubscribedDate = plan.SubscribedDate.ToString("MM-dd-yyyy"),
                        ExpiredDate = plan.ExpiredDate.ToString("MM-dd-yyyy"),
                        PlanType = plan.PlanType.ToString(),
                        FlagColor = plan.FlagColor == 1 ? "Red" : "Blue",
                        drivers = plan.drivers,
                        fleet_manager = plan.fleet_manager,
                        service_manager = plan.service_manager,
                        vehicle = plan.vehicle,
                        driver_companyplan = plan.driver_companyplan,
                        fleetmanager_companyplan = plan.fleetmanager_companyplan,
                        servicemanager_companyplan = plan.servicemanager_companyplan,
                        vehicle_companyplan = plan.vehicle_companyplan
                    }
                };

                // Returns HTTP 200 with the envelope, which now holds both Response and Data.
                return Ok(response);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace. The client never sees
                // the message and gets the generic text below instead.
                _logger.LogError($"Error during login: {ex.Message}");
                response.Response = new ResponseInfo { ResponseCode = "500", ResponseMessage = "Internal server error." };
                // No Data is attached to the error response, so the client receives only the 500
                // code and the generic message.
                return StatusCode(500, response);
            }
        }
    }
}
