/*
 * Handles two tenant-scoped account changes: a password reset checked against the old password,
 * and setting a user's term_condition value. Both read the Domain-Name header, append ".mom", and
 * find the company row in _truckDbContext. That company's connection_string then opens a
 * per-tenant context from _childDbContextFactory, which is disposed when its using block ends. The
 * reset path runs every input check before touching any database, so bad input costs no query.
 * Every reply wraps a ResponseInfo in ApiResponses<object>, with ResponseCode mirroring the HTTP
 * status.
 */
using DataLayer.Data;
using DataLayer.Models.Request.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BusinessRepository.IServices.IData;
using DataLayer.Models.Master.Company;

namespace Controller.Controllers.Authentication
{
    public partial class authenticationController : ControllerBase
    {
        /// <summary>
        /// Open to unauthenticated callers, so the caller is identified only by the email and old
        /// password in the body.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("reset_password")]
        public async Task<IActionResult> ResetPassword([FromBody] DataLayer.Models.Request.Super_admin.resetpasswordrequest request)
        {
            var apiResponse = new DataLayer.Models.Response.ApiResponses<object>();
            // The values are used as received; no decoding happens here, and a null value makes
            // Regex.IsMatch throw ArgumentNullException.
            var decodedNewPassword = request.new_password; 
            var decodedConfirmPassword = request.confirm_password;

            // Regex pattern for validating the password
            var regex = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[@$!%*?&#])[A-Za-z\d@$!%*?&#]{6,12}$");
            // Check if the new password matches the regex pattern
            if (!regex.IsMatch(decodedNewPassword))
            {
                // The pattern needs 6 to 12 characters, drawn only from letters, digits and
                // @$!%*?&#, with at least one lowercase letter, one uppercase letter, one digit
                // and one of those symbols. For example, "Abc1@x" passes, "abc1@x" fails with no
                // uppercase, and "Abcdefg1@xyz9" fails at 13 characters.
                apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                {
                    ResponseCode = "400",
                    ResponseMessage = "New password must contain at least 1 uppercase letter, 1 lowercase letter, 1 number, and 1 special character."
                };
                return BadRequest(apiResponse);
            }

            // Check if the confirm password matches the regex pattern
            if (!regex.IsMatch(decodedConfirmPassword))
            {
                // The confirm value is tested on its own, so a bad confirm value is reported here
                // before the mismatch check below can run.
                apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                {
                    ResponseCode = "400",
                    ResponseMessage = "Confirm password must contain at least 1 uppercase letter, 1 lowercase letter, 1 number, and 1 special character."
                };
                return BadRequest(apiResponse);
            }

            // Check if the new password is different from the old password
            if (request.old_password == request.new_password)
            {
                apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                {
                    ResponseCode = "400",
                    ResponseMessage = "New password cannot be the same as the old password.",
                    Errors = "New password must be different from the old password"
                };
                return BadRequest(apiResponse);
            }
            // If old equals confirm while new differs from old, then new also differs from
            // confirm. This branch fires first and gives its own message, for example old
            // "Aa1@aa", new "Bb2@bb", confirm "Aa1@aa".
            if (request.old_password == request.confirm_password)
            {
                apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                {
                    ResponseCode = "400",
                    ResponseMessage = "Confirm password cannot be the same as the old password.",
                    Errors = "New password must be different from the old password"
                };
                return BadRequest(apiResponse);
            }

            // String inequality in C# is ordinal and case-sensitive, so "Aa1@aa" and "aa1@AA"
            // count as different.
            if (request.new_password != request.confirm_password)
            {
                apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                {
                    ResponseCode = "400",
                    ResponseMessage = "New password and confirm password do not match.",
                    Errors = "Password confirmation mismatch."
                };
                return BadRequest(apiResponse);
            }

            // A missing header gives null, and the concatenation then yields just ".mom". A header
            // of "acme" yields "acme.mom".
            var domainName = Request.Headers["Domain-Name"].FirstOrDefault();
            var companyName = domainName + ".mom";

            // If several rows share the domain, FirstOrDefaultAsync takes the first one returned.
            var company = await _truckDbContext.company.Where(c => c.domain_name == companyName).FirstOrDefaultAsync();
            if (company == null)
            {
                apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                {
                    ResponseCode = "404",
                    ResponseMessage = "Company not found."
                };
                return NotFound(apiResponse);
            }

            // The using block disposes the tenant context on every path, both the early returns
            // and the return after saving.
            using (var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string))
            {
                // SingleOrDefaultAsync returns null when no row matches and throws
                // InvalidOperationException when two or more users share the email.
                var user = await childDbContext.user_creations.SingleOrDefaultAsync(u => u.email == request.email);

                if (user == null)
                {
                    apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                    {
                        ResponseCode = "400",
                        ResponseMessage = "Valid/invalid email-id."
                    };
                    // An unknown email returns 400 rather than 404.
                    return BadRequest(apiResponse);
                }

                // Verify the old password before updating
                if (!BCrypt.Net.BCrypt.Verify(request.old_password, user.password_hash, enhancedEntropy: false, hashType: BCrypt.Net.HashType.SHA384))
                {
                    apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                    {
                        ResponseCode = "400",
                        ResponseMessage = "Old password is incorrect.",
                        Errors = "Incorrect old password."
                    };
                    return BadRequest(apiResponse);
                }

                // The OTP fields are cleared here so that no earlier forgot-password state stays
                // on the row.
                user.password_hash = HashPassword(request.new_password);
                user.forget_otp = null; // Clear the OTP after resetting
                user.otp_expiration = null; // Clear the OTP expiration
                user.updated_at = DateTime.UtcNow; // Update the timestamp

                // The user came from a tracked query, so SaveChangesAsync writes the changed
                // columns without an explicit Update call.
                await childDbContext.SaveChangesAsync();

                apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                {
                    ResponseCode = "200",
                    ResponseMessage = "Password reset successfully.",
                    Errors = "Password reset successfully."
                };
                return Ok(apiResponse);
            }
        }

        /// <summary>
        /// Uses BCrypt with its default work factor and a random salt, so hashing the same password
        /// twice gives different strings. A stored hash can therefore only be checked through
        /// Verify, never by comparing strings.
        /// </summary>
        private string HashPassword(string password)
        {
            return BCrypt.Net.BCrypt.HashPassword(password);
        }

        [HttpPut("update_termcondition_fleetmanager")]
        public async Task<IActionResult> UpdateTermCondition([FromBody] DataLayer.Models.Request.Course_Admin.UpdateTermConditionRequestfleet request)
        {
            var apiResponse = new DataLayer.Models.Response.ApiResponses<object>();

            // Get company based on domain name from header
            var domainName = Request.Headers["Domain-Name"].FirstOrDefault();
            var companyName = domainName + ".mom";

            // This is the same tenant lookup as in ResetPassword, including the ".mom" suffix and
            // the 404 when no company matches.
            var company = await _truckDbContext.company.Where(c => c.domain_name == companyName).FirstOrDefaultAsync();
            if (company == null)
            {
                apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                {
                    ResponseCode = "404",
                    ResponseMessage = "Company not found."
                };
                return NotFound(apiResponse);
            }

            using (var childDbContext = _childDbContextFactory.CreateDbContext(company.connection_string))
            {
                // Fetch the useradmin
                var useradmin = await childDbContext.user_creations
                    .Where(ca => ca.user_id == request.fleet_id && ca.roles == request.role_id)
                    .FirstOrDefaultAsync();

                // A null result means no row has both the given user_id and roles value, so a real
                // user sent with the wrong role_id also gets 404. Otherwise the entity is tracked,
                // and the Update call below marks every column as modified, so SaveChangesAsync
                // writes the whole row, not only term_condition.
                if (useradmin == null)
                {
                    apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                    {
                        ResponseCode = "404",
                        ResponseMessage = "Fleet manager not found."
                    };
                    return NotFound(apiResponse);
                }

                // Update the term_condition field
                useradmin.term_condition = request.term_condition;

                // Update the Useradmin entity in the context
                childDbContext.user_creations.Update(useradmin);

                // Save changes to the database
                await childDbContext.SaveChangesAsync();

                apiResponse.Response = new DataLayer.Models.Response.ResponseInfo
                {
                    ResponseCode = "200",
                    ResponseMessage = "Term condition updated successfully."
                };
                // Success returns 200 with no Errors text, unlike the reset endpoint, which
                // repeats its message in Errors.
                return Ok(apiResponse);
            }
        }
    }
}
