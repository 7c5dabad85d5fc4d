/*
 * Handles mobile sign-in for a company user: a Domain-Name header selects a company in the shared
 * database, and the company's connection string opens a per-company database where the credentials
 * are checked. The checks run in order: the header is present, CheckDomain returns status 200, an
 * active company exists, and its plan has not expired. Then the user must match an active email
 * with a BCrypt hash and hold role 2. On success the device token is saved, the
 * market-subscription flag is read, and a JWT and profile are returned; any exception becomes a
 * 500 response.
 */
using BusinessRepository.Global.Repository;
using DataLayer.Context;
using DataLayer.Contracts.Common;
using DataLayer.Models.Child.User;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Request.Company;
using DataLayer.Models.Request.User;
using DataLayer.Models.Response;
using GoogleAuth;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Controller.Controllers.Authentication;

public partial class authenticationController : ControllerBase
{
    [HttpPost("login")]
    public async Task<IActionResult> Login([FromBody] company_login_request_mobile request)
    {
        // One response envelope is filled on every path, so each error and success returns the
        // same shape with ResponseInfo set.
        var response = new ApiResponses<object>();
        try
        {
            // Get the domain name from the request headers
            var domainName = HttpContext.Request.Headers["Domain-Name"].FirstOrDefault();
            if (string.IsNullOrEmpty(domainName))
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "400",
                    ResponseMessage = "Domain name is required in headers."
                };
                return BadRequest(response);
            }

            // CheckDomain's result is used only as a gate: anything other than an ObjectResult
            // with status 200 is passed straight back to the caller.
            var result = await CheckDomain(domainName);
            if (!(result is ObjectResult objectResult && objectResult.StatusCode == 200))
            {
                return result as ObjectResult;
            }

            // Stored domain names carry a ".mom" suffix, so a header of "fleet" is looked up as
            // "fleet.mom".
            var companyName = $"{domainName}.mom";
            var company = await _truckDbContext.company
                .FirstOrDefaultAsync(c => c.domain_name == companyName && c.status == Status.active);

            // This second lookup has no status filter; its result is what goes into the JWT, while
            // the active-only match decides whether login goes ahead.
            var companyDetails = await _truckDbContext.company
                .Where(c => c.domain_name == companyName)
                .FirstOrDefaultAsync();

            if (company == null)
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "404",
                    ResponseMessage = "Company not found."
                };
                return NotFound(response);
            }

            if (company.status == Status.inactive)
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "401",
                    ResponseMessage = "Company is inactive."
                };
                return Unauthorized(response);
            }

            // The company's plan rows are joined to the pricing catalogue on plan_id, and only the
            // first match is taken, so only one subscription's expiry is checked.
            var companyPlan = await _truckDbContext.company_plans
                .Where(cp => cp.company_id == company.id)
                .Join(_truckDbContext.pricing_plans,
                      cp => cp.plan_id,
                      pp => pp.plan_id,
                      (cp, pp) => new
                      {
                          PlanName = pp.plan_name,
                          PlanDescription = pp.plan_description,
                          AmountPerMonth = pp.amount_month,
                          AmountPerYear = pp.amount_year,
                          Currency = pp.currency,
                          SubscribedDate = cp.subscribed_date,
                          ExpiredDate = cp.expired_date,
                          PlanType = cp.plan_type,
                          FlagColor = cp.GetFlagColor(),
                          pp.drivers,
                          pp.fleet_manager,
                          pp.service_manager,
                          pp.vehicle
                      })
                .FirstOrDefaultAsync();
            // The expiry is compared with UTC time, so an ExpiredDate even a moment before now
            // refuses login with 403.
            if (companyPlan.ExpiredDate < DateTime.UtcNow)
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "403",
                    ResponseMessage = "If the company's subscription has expired, the user will not be able to log in, and a response indicating the expiration will be returned to prevent access."
                };
                return StatusCode(403, response);
            }

            // Define DataLayer.Context dynamically based on the company's Child database
            using var TruckDbContext = _childDbContextFactory.CreateDbContext(company.connection_string);

            // Query the user by email
            var user = await TruckDbContext.user_creations
                .Where(u => u.email == request.email && u.status == Status.active)
                .FirstOrDefaultAsync();

            // A missing user and a wrong password give the same 401 message, so the response does
            // not reveal which one failed.
            if (user == null || !BCrypt.Net.BCrypt.Verify(request.password, user.password_hash))
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "401",
                    ResponseMessage = "Invalid credentials."
                };
                return Unauthorized(response);
            }

            // Fetch role information
            var role = await TruckDbContext.Roles_By_Users
                .Where(ru => ru.user_id == user.user_id && ru.role_id == 2)
                .Join(TruckDbContext.user_Roles,
                      ru => ru.role_id,
                      r => r.role_id,
                      (ru, r) => new
                      {
                          r.role_name,
                          r.role_id
                      })
                .FirstOrDefaultAsync();
            if (role == null)
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "403",
                    ResponseMessage = "User is not authorized to log in.",
                    Errors = "Unauthorized role."
                };
                return NotFound(response);
            }

            // The device token and type are saved to the company database before the token is
            // built, so they are stored even if a later step throws.
            user.fcm_device_token = request.device_token;
            user.device_type = request.device_type;
            await TruckDbContext.SaveChangesAsync();

            // This query uses the raw header value, not the ".mom" form, to match market
            // subscriptions in the shared database.
            var pmsApproved = await _truckDbContext.Fleetdriver_Marketsubscriptions
                   .Where(ms => ms.user_id == user.user_id && ms.domain_name == domainName)
                   .Select(ms => ms.market_subscribed)
                   .FirstOrDefaultAsync();

            // No row or a null market_subscribed both become false.
            bool isPmsApproved = pmsApproved.GetValueOrDefault();

            // Generate token and response
            var token = _authUtils.GenerateJwtToken(user, companyDetails);
            response.Response = new ResponseInfo
            {
                ResponseCode = "200",
                ResponseMessage = "Login successful.",
                Errors = ""
            };
            response.Data = new
            {
                Token = token,
                User = new
                {
                    user_id = user.user_id,
                    firstname = user.firstname,
                    email = user.email,
                    photo = string.IsNullOrEmpty(user.profile_Image) ? null : baseUrl + user.profile_Image,
                    signature = string.IsNullOrEmpty(user.profile_signature) ? null : baseUrl + user.profile_signature,
                    phone = user.phone,
                    role_name = role?.role_name,
                    role_id = role?.role_id,
                    pms = isPmsApproved
                }
            };

            return Ok(response);
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, and the caller gets a generic 500 with no
            // details.
            _logger.LogError($"Error during login: {ex.Message}");
            response.Response = new ResponseInfo
            {
                ResponseCode = "500",
                ResponseMessage = "Internal server error."
            };
            return StatusCode(500, response);
        }
    }
}
