/*
 * Registers a new company from a form post by creating, in order, a company record, a superadmin
 * linked to that company, a zero-amount "Basic" plan and a subscription history entry, and then
 * emailing the request and storing the serial number in session. Each stage runs only when the one
 * before it succeeded. Otherwise the method returns that stage's status and message. Unique
 * identifiers come from do-while loops that keep generating candidates until the matching
 * user-context check returns false. Any exception thrown along the way, including a bad date, ends
 * in the catch block's 500 response.
 */
using BusinessRepository.Cloud.AWS.SES;
using BusinessRepository.EmailService;
using BusinessRepository.FileDownload;
using BusinessRepository.FileService;
using BusinessRepository.GlobalConfig.ActivityLog;
using BusinessRepository.GlobalConfig.Session;
using BusinessRepository.Login.Models.Response;
using BusinessRepository.Logs;
using BusinessRepository.MailServices;
using BusinessRepository.StorageManagement;
using BusinessRepository.Timezone;
using DataLayer.Models;
using DataLayer.Models.Businesses.OTP;
using DataLayer.Models.Child.Activity;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Child.Teleconsultation.Mail;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master.Industries;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Master.StatusType;
using DataLayer.Models.Master.Super_admin;
using DataLayer.Models.Request.User.Sign_up;
using DataLayer.Models.Response;
using DataLayer.Models.Token;
using DataLayer.Services.Company.CompanyMaintanence;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Stripe;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Controller.Controllers.Authentication
{
    [Route("api/[controller]")]
    [ApiController]
    public partial class authenticationController : ControllerBase
    {
        // API record creation
        [HttpPost("company_registration")]
        public async Task<IActionResult> company_registration([FromForm] company_registration_model companyModel)
        {
            // One response object serves every branch, and each branch fills in its own status,
            // message and success flag before returning.
            var response = new ApiResponses<object>();
            try
            {
                string? companyCode;
                // Type is trimmed and lowercased before the lookup, so entries in type_List only
                // match if they are stored the same way.
                if (info_log.type_List.Contains(companyModel.Type?.Trim().ToLower()))
                {
                    // The do-while always generates at least one code and repeats while
                    // check_company_code reports the candidate as true.
                    do
                    {
                        companyCode = _tokencontext.GenerateUniqueCode(Controller.Purpose.Controller.User);
                    }
                    while (_usercontext.check_company_code(companyCode));

                    // A true result lets registration continue, and false falls through to the 409
                    // "Duplicate Email" response.
                    if (_usercontext.check_email(companyModel.Email))
                    {
                        // This GUID string becomes the company's serial_no, goes into the
                        // notification email, and is kept in session at the end.
                        var serialNo = Guid.NewGuid().ToString();
                        string? status_id;
                        do
                        {
                            // status_id becomes the plan's id in both create_plan and the
                            // subscription's plan_id, and its uniqueness is checked with
                            // check_passwordtoken.
                            status_id = _tokencontext.GenerateUniqueCode(Controller.Purpose.Controller.Status);
                        }
                        while (_usercontext.check_passwordtoken(status_id));

                        // The company starts with status false and an empty logo path. A missing
                        // Start_Time or End_Time throws ArgumentNullException, and unparsable text
                        // throws FormatException, and both end in the 500 response.
                        // ToUniversalTime treats a time string with no offset as local server
                        // time, so "09:00" becomes 09:00 in the server's zone, converted to UTC.
                        company company = new()
                        {
                            company_name = companyModel.Company_Name?.Trim(),
                            company_code = companyCode,
                            email = companyModel.Email?.Trim(),
                            address = companyModel.Address?.Trim(),
                            state = companyModel.State?.Trim(),
                            country = companyModel.Country?.Trim(),
                            pin_code = companyModel.Pin_Code?.Trim(),
                            gst = companyModel.Gst?.Trim(),
                            status = false,
                            web_url = companyModel.Web_Url?.Trim(),
                            serial_no = serialNo,
                            employee_count = companyModel.Employee_Count,
                            industry_type = companyModel.Industry_Type?.Trim(),
                            contact_number = companyModel.Contact_Number?.Trim(),
                            register_number = companyModel.Register_Number?.Trim(),
                            logo_path = "",
                            start_time = DateTime.Parse(companyModel.Start_Time ?? throw new ArgumentNullException("Start_Time")).ToUniversalTime(),
                            end_time = DateTime.Parse(companyModel.End_Time ?? throw new ArgumentNullException("End_Time")).ToUniversalTime(),
                            type = companyModel.Type?.Trim().ToLower()
                        };

                        // A null result means the company was not stored, and the method returns
                        // the "Previous Data are cleared" message.
                        var companys = await _usercontext.Register_company(company);
                        if (companys != null)
                        {
                            string? ids;
                            do
                            {
                                // The admin id is generated for the Log purpose and repeats while
                                // check_emp_id returns true for the candidate.
                                ids = _tokencontext.GenerateUniqueCode(Controller.Purpose.Controller.Log);
                            }
                            while (_usercontext.check_emp_id(ids));

                            // The admin takes the new company's id from the stored record. Its
                            // name comes from accountcontext.tenant rather than the form, and
                            // department, designation and role are left empty.
                            superadmins admin = new()
                            {
                                super_admin_id = ids,
                                company_id = companys.company_id,
                                // if the request is oragnization, means the organization will be treated as superadmin 
                                admin_name = accountcontext.tenant,
                                email = companyModel.Email?.Trim(),
                                department = "",
                                designation = "",
                                role = ""
                            };
                            // Register_admin reports success as a bool, and false leads to the
                            // "Superadmin Issues" response.
                            if (_usercontext.Register_admin(admin))
                            {
                                // These fixed values define the starting plan: a staff limit of 4,
                                // an amount of 0, all monitoring and teleconsultation flags off,
                                // and the values 1, 3, 6 and 12 that the subscription copies
                                // unchanged.
                                plans plans = new()
                                {
                                    plan_name = "Basic",
                                    staff_limit = 4,
                                    amount = 0,
                                    live_teleconsultation = false,
                                    monthly = 1,
                                    quarterly = 3,
                                    semi_annual = 6,
                                    annual = 12,
                                    queue_monitoring = false,
                                    report_monitoring = false,
                                    teleconsultation = false
                                };
                                // The plan is created with status_id as its id and the new admin
                                // as creator. Nothing here checks its outcome, so the subscription
                                // step runs either way.
                                _companyMaintenanceContext.create_plan(plans, status_id, admin.super_admin_id);
                                // The history row mirrors the plan's fields and points to it
                                // through status_id. Dates and every payment field are null, and
                                // the amount is 0. The client IP and the IP-based city are awaited
                                // one after the other.
                                subscription_history subscription = new()
                                {
                                    amount = plans.amount,
                                    company_id = admin.company_id,
                                    created_by = admin.super_admin_id,
                                    live_teleconsultation = plans.live_teleconsultation,
                                    monthly = plans.monthly,
                                    queue_monitoring = plans.queue_monitoring,
                                    report_monitoring = plans.report_monitoring,
                                    semi_annual = plans.semi_annual,
                                    teleconsultation = plans.teleconsultation,
                                    quarterly = plans.quarterly,
                                    annual = plans.annual,
                                    plan_id = status_id,
                                    plan_name = plans.plan_name,
                                    created_at = DateTime.UtcNow,
                                    ip_address = await GetClientIpAddress(),
                                    location = await city_by_ip(),
                                    start_date = null,
                                    end_date = null,
                                    payment_id = null,
                                    payment_account = null,
                                    payment_method = null,
                                    payment_platform = null,
                                    payment_status = null
                                };
                                // Only a true result here leads to the email, the session write
                                // and the 200 response.
                                if (_usercontext.create_subscription_history(subscription))
                                {
                                    // The email body uses the email and serial_no from the stored
                                    // company returned by Register_company, not from the local
                                    // object.
                                    string body = _mailService.company_request(companys.email, companys.serial_no);
                                    _init_email.Send(companys.email, "Request for new Organization - " + info_log.other_branch_name, body);
                                    string Message = _usercontext.ins_company(company.email, company.company_name);
                                    // Storing serialNo under the "serialNo" key keeps it available
                                    // to later requests that share this session.
                                    HttpContext.Session.SetString("serialNo", serialNo);

                                    // Success returns no results, only the message that the
                                    // details went to the admin.
                                    response.StatusCode = 200;
                                    response.Message = "Details Sent to Admin";
                                    response.Success = true;
                                    response.Results = null;
                                    return Ok(response);
                                }
                                else
                                {
                                    // The body reports 500, but BadRequest sets the HTTP status to
                                    // 400, and the same is true of the two failure branches below.
                                    response.StatusCode = 500;
                                    response.Message = "Subsription Issues";
                                    response.Success = false;
                                    response.Results = null;
                                    return BadRequest(response);
                                }
                            }
                            else
                            {
                                response.StatusCode = 500;
                                response.Message = "Superadmin Issues";
                                response.Success = false;
                                response.Results = null;
                                return BadRequest(response);
                            }
                        }
                        else
                        {
                            response.StatusCode = 500;
                            response.Message = "Previous Data are cleared, Try Again";
                            response.Success = false;
                            response.Results = null;
                            return BadRequest(response);
                        }
                    }
                    else
                    {
                        // The email check failed, so this returns a 409 Conflict without creating
                        // any record.
                        response.StatusCode = 409;
                        response.Message = "Duplicate Email";
                        response.Success = false;
                        return Conflict(response);
                    }
                }
                else
                {
                    // The type is not in type_List, so this returns 409 before any code is
                    // generated or anything is stored.
                    response.StatusCode = 409;
                    response.Message = "You have mentioned Wrong purpose";
                    response.Success = false;
                    return Conflict(response);
                }
            }
            catch (Exception)
            {
                // Parse errors, null times, and failures in the database, code generation or email
                // sending all land here and return HTTP 500 with a generic message.
                response.StatusCode = 500;
                response.Message = "Server error";
                response.Success = false;
                response.Results = null;
                return StatusCode(500, response);
            }
        }
    }
}
