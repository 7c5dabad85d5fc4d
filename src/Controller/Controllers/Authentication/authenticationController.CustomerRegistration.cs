/*
 * Registers a new tenant company from a multipart form and answers with an ApiResponses envelope.
 * The request is checked in this order: model validity, the domain "landing", a duplicate company
 * name, a duplicate domain and an unknown plan. Each failed check ends in 400 before anything is
 * written. Then the optional logo is saved under wwwroot/Images, and the company row is stored
 * with a hashed generated password and a per-tenant MySQL connection string. Only after that save
 * do the mail, plan assignment, sub-database creation and super-admin notification run, and the
 * response carries a projection of the saved row.
 */
using CorePush.Google;
using DataLayer.Models.Child.Mob_Notification;
using DataLayer.Models.Enums;
using DataLayer.Models.Master.Company;
using DataLayer.Models.Master.Plans;
using DataLayer.Models.Master.Reset_Password;
using DataLayer.Models.Master.Super_admin;
using DataLayer.Models.Response;
using DataLayer.Models.Request.User.Sign_up;
using DataLayer.Models.Views;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using MySqlConnector;
using System.Drawing;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography;
using Document = iTextSharp.text.Document;

namespace Controller.Controllers.Authentication
{
    public partial class authenticationController : ControllerBase
    {
        /// <summary>
        /// customer registration api 
        /// </summary>
        /// <param name="companyModel"></param>
        /// <returns></returns>
        [HttpPost("customer_registration")]
        public async Task<IActionResult> RegisterCompanyAsync([FromForm] company_registration_model companyModel)
        {
            // One envelope object serves every exit; each failure path sets only Response and
            // leaves Data unset.
            var response = new ApiResponses<object>();
            if (!ModelState.IsValid)
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "400",
                    ResponseMessage = "Invalid input."
                };
                return BadRequest(response);
            }
            var existingCompany = await _truckDbContext.company.FirstOrDefaultAsync(c => c.company_name == companyModel.company_name);
            // A requested domain of "landing" is refused with the same message used for a taken
            // company name. This test runs after the name lookup query but before that query's
            // result is checked.
            if (companyModel.domain_name == "landing")
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "400",
                    ResponseMessage = "Company with this name already exists."
                };
                return BadRequest(response);
            }
            if (existingCompany != null)
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "400",
                    ResponseMessage = "Company with this name already exists."
                };
                return BadRequest(response);
            }
            // Stored domains carry a ".mom" suffix, so uniqueness is tested on the suffixed form:
            // a request for "acme" is checked against, and stored as, "acme.mom".
            var domainName = companyModel.domain_name + ".mom";
            var existingDomain = await _truckDbContext.company.AnyAsync(c => c.domain_name == domainName);
            if (existingDomain)
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "400",
                    ResponseMessage = "Domain name already in use."
                };
                return BadRequest(response);
            }
            // The plan row is kept because its drivers, fleet_manager, service_manager and vehicle
            // values are passed to company_plans later.
            var plans = await _truckDbContext.pricing_plans.FirstOrDefaultAsync(c => c.plan_id == companyModel.PlanId);
            if (plans == null)
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "400",
                    ResponseMessage = "Invalid plan."
                };
                return BadRequest(response);
            }
            // Stays null when no file or an empty file is posted, and the company row then stores
            // no image path.
            string companyImagePath = null;
            if (companyModel.company_image != null && companyModel.company_image.Length > 0)
            {
                // Max allowed file size: 100 MB
                if (companyModel.company_image.Length > 104857600)
                {
                    // The image errors answer with a plain error object instead of the
                    // ApiResponses envelope; the 413 code is only in the body, and the HTTP status
                    // is still 400.
                    return BadRequest(new
                    {
                        error = new
                        {
                            code = "413",
                            message = "Company image exceeds the maximum allowed size of 100 MB."
                        }
                    });
                }

                // Only the file name's extension is checked, and case is ignored, so "Logo.PNG"
                // passes as ".png".
                var imageExtension = Path.GetExtension(companyModel.company_image.FileName).ToLowerInvariant();
                if (!new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" }.Contains(imageExtension))
                {
                    return BadRequest(new
                    {
                        error = new
                        {
                            code = "400",
                            message = "Company image must be a JPG, JPEG, PNG, GIF, BMP or WEBP file."
                        }
                    });
                }

                var directoryPath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "Images");
                // A fresh GUID name keeps uploads from overwriting each other whatever the client
                // named the file; only the extension is kept.
                var uniqueFileName = Guid.NewGuid().ToString() + imageExtension;
                var fullPath = Path.Combine(directoryPath, uniqueFileName);

                // Ensure the directory exists
                Directory.CreateDirectory(directoryPath);

                // Image saving logic with a retry mechanism
                for (int i = 0; i < 3; i++)
                {
                    // Up to three attempts are made, 100 ms apart, and only an IOException is
                    // retried. On the third failure it is rethrown with the last message, so no
                    // company row is written. FileMode.Create truncates anything a failed attempt
                    // left behind.
                    try
                    {
                        using (var fileStream = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await companyModel.company_image.CopyToAsync(fileStream);
                        }
                        // The stored path is web-relative under wwwroot, not the absolute disk
                        // path.
                        companyImagePath = $"/Images/{uniqueFileName}";
                        break; // Break the loop if saving is successful
                    }
                    catch (IOException ex)
                    {
                        if (i == 2) // Last retry attempt
                        {
                            throw new IOException($"Error saving image: {ex.Message}");
                        }
                        await Task.Delay(100); // Wait for a brief period before retrying
                    }
                }
            }
            var lastCompany = await _truckDbContext.company.OrderByDescending(t => t.id).FirstOrDefaultAsync();
            // The reference id is the highest existing id plus one: with a last id of 41 the new
            // company gets "CM0-42", and an empty table gives "CM0-1". It is computed before the
            // insert and is not read back from the saved row.
            var company_refid = lastCompany == null ? "CM0-1" : "CM0-" + (lastCompany.id + 1);
            // The plain password exists only in memory; the row gets its BCrypt hash, and the raw
            // value is passed only to confirm_Mail below.
            var rawPassword = GenerateRandomPassword();
            var password = BCrypt.Net.BCrypt.HashPassword(rawPassword);

            // The tenant database is named after the company name as entered, not after the
            // domain; the server comes from _subDatabaseServer.
            var connectionstring = new MySqlConnectionStringBuilder
            {
                Server = _subDatabaseServer,
                Database = companyModel.company_name,
                UserID = "admin",
                Password = "YOUR_DB_PASSWORD"
            }.ConnectionString;

            // New companies start as Approved and are recorded as created by user 1.
            var company = new company
            {
                company_refid = company_refid,
                domain_name = domainName,
                company_name = companyModel.company_name,
                company_email = companyModel.company_email,
                company_phone = companyModel.company_phone,
                address = companyModel.address,
                contact_person_name = companyModel.contact_person_name,
                contact_person_email = companyModel.contact_person_email,
                contact_person_phone = companyModel.contact_person_phone,
                password = password,
                status = Status.Approved,
                company_image_Path = companyImagePath,
                created_by = 1,
                created_at = DateTime.UtcNow,
                connection_string = connectionstring,
            };
            _truckDbContext.company.Add(company);
            // This save assigns company.id, which the projection, the plan assignment and the
            // notification all use.
            await _truckDbContext.SaveChangesAsync();
            // The projection reloads the row but omits password and connection_string, so neither
            // the hash nor the connection string reaches the response.
            var currentCompany = await _truckDbContext.company
                .Where(c => c.id == company.id)
                .Select(c => new
                {
                    c.id,
                    c.domain_name,
                    c.company_name,
                    c.company_email,
                    c.company_phone,
                    c.address,
                    c.contact_person_name,
                    c.contact_person_email,
                    c.contact_person_phone,
                    c.company_image_Path,
                    c.status,
                    c.created_by,
                    c.created_at,
                })
                .FirstOrDefaultAsync();
            if (currentCompany == null)
            {
                response.Response = new ResponseInfo
                {
                    ResponseCode = "500",
                    ResponseMessage = "Failed to retrieve company details after saving."
                };
                return StatusCode(500, response);
            }
            // The mail gets the domain as entered, without the ".mom" suffix.
            confirm_Mail(companyModel.company_name, companyModel.company_email, companyModel.contact_person_name, companyModel.contact_person_email, rawPassword, companyModel.domain_name);
   
            // These steps run after the company row is committed, so an exception from
            // company_plans or CreateSubDatabase propagates while the saved company stays in the
            // table.
            await company_plans(_truckDbContext, company.id, companyModel.PlanId, companyModel.Plan_month, plans.drivers, plans.fleet_manager, plans.service_manager, plans.vehicle);
            await CreateSubDatabase(currentCompany.company_name);
            // The notification always targets the super admin whose id is 1.
            var superAdmin = await _truckDbContext.superadmin.FirstOrDefaultAsync(sa => sa.id == 1);
            string adminId = superAdmin.id.ToString();
            string adminMessage = $"The {currentCompany.company_name} has been successfully created.";
            try
            {
                if (adminId != null)
                {
                    // The hub method name is built from the admin id, so admin 1 listens on
                    // "1_ReceiveNotification".
                    await _hubContext.Clients.User(adminId).SendAsync($"{adminId}_ReceiveNotification", adminMessage);
                    Console.WriteLine($"Notification sent to user {adminId} successfully! 🎉");
                    var approvedCompany = await _truckDbContext.company.FirstOrDefaultAsync(c => c.domain_name == company.domain_name && c.status == Status.Approved);
                    // The stored notification runs from the new company's id to the admin's id,
                    // unread, with status 1.
                    var notification = new Notification_Creation
                    {
                        from_user = company.id,
                        to_user = Int32.Parse(adminId),
                        notif_message = adminMessage,
                        is_read = false,
                        status = 1,
                        notif_date = DateTime.UtcNow
                    };
                    _truckDbContext.Notification_Creations_Master.Add(notification);
                    await _truckDbContext.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                // Any failure while sending or storing the notification is only written to the
                // console; registration still answers 200.
                Console.WriteLine($"Notification failed to send to user {adminId}. Error: {ex.Message} 😞");
            }
            response.Response = new ResponseInfo
            {
                ResponseCode = "200",
                ResponseMessage = "Tenant created successfully.",
                Errors = ""
            };
            // Data wraps the projection in an object with a single currentCompany property.
            response.Data = new
            {
                currentCompany
            };
            return Ok(response);
        }

    }
}
