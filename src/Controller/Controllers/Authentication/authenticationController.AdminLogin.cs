/*
 * Handles the admin (company) login endpoint by checking a mode header, the request body and a
 * link header before handing the login off to a command factory. Control passes through a chain of
 * checks in order: mode header present and parseable, request validation, the company's plan and
 * link, a company looked up by email, and an account-state check. A single response object
 * collects errors along the way and is returned by whichever branch stops the request. Only a
 * command of type Add performs a login. Any other parsed mode falls through to an empty 200.
 */
using System;
using EmployeeManagement.Models.Context;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using DataLayer.Models.Enums;
using Microsoft.AspNetCore.Http.HttpResults;
using DataLayer.Services.Company;
using BusinessRepository.Authentication.Commands.CompanyLogin;
using BusinessRepository.Authentication.Queries.CompanyLogin;
using DataLayer.Models.Response;
using DataLayer.Models.Response.Messages;
using DataLayer.Models.Response.Messages.Validation;
using DataLayer.Services.Authentication;
using DataLayer.Utils.Generators;
using BusinessRepository.Company.Queries;
using DataLayer.Models.Choice;
using BusinessRepository.Company.Commands.Create;
using DataLayer.Models.Child.User;
using DataLayer.Models.Master.Company;
using Swashbuckle.AspNetCore.Swagger;
using DataLayer.Models.Request.Company;
using BusinessRepository.Common.Commands.CommandFactory;
using DataLayer.Logger;
using BusinessRepository.Company.Commands.Update;
using BusinessRepository.Company.Queries.Detail;
using DataLayer.Models.Response.Authentication;
using BusinessRepository.User.Commands.Auth;

namespace Controller.Controllers.Authentication
{
    [Route("api/[controller]")]
    [ApiController]
    public partial class authenticationController : ControllerBase
    {
        [HttpPost("admin/login")]
        public async Task<IActionResult> CompanyLogin([FromBody] company_login_request request)
        {
            var response = new ApiResponses<object>(); //object Response

            try
            {
                var mode = Request.Headers["x-Mode"];
                var companyIDHeader = Request.Headers["CompanyID"];
                var link = Request.Headers["link"];

                if (string.IsNullOrEmpty(mode))
                {
                    response.IsError = true;
                    response.Errors.Add(ResponseMessages.ModeHeaderCannotBeNullOrEmpty.GetErrorDetail());
                    return BadRequest(response);
                }

                // A null result means the header's text matched no known command or query type,
                // which is reported separately from a missing header.
                var commandOrQueryType = ParseCommandOrQueryType(mode);

                if (commandOrQueryType == null)
                {
                    response.IsError = true;
                    response.Errors.Add(ResponseMessages.ModeHeaderValueNotExist.GetErrorDetail());
                    return BadRequest(response);
                }

                // Only the Add command runs the login. Every other valid mode skips this block.
                if (commandOrQueryType.CommandOrQuery == CommandOrQuery.Command && commandOrQueryType.Command == Command.Add)
                {
                    response.data = new object();
                    // General validation for required properties and constraints
                    var requestValidation = await ValidateRequestAsync(request);
                    if (!requestValidation.IsValidated)
                    {
                        response.IsError = true;
                        response.Errors = requestValidation.Errors;
                        // Throwing here jumps to the CommonApplicationException catch, which
                        // returns the validation errors as a 400 without logging.
                        throw new CommonApplicationException();
                    }

                    // Data is the company linked to the link header. It is read only when check is
                    // true.
                    var (check, Message, Data) = await CheckPlanStatusAndGetInfoByLink(link);
                    if (check == false)
                    {
                        response.IsError = true;
                        response.Errors.Add("[link invalid] for company can change error in future: Code -> Message. Code is in Data and Message is in Status Object");
                    }
                    else
                    {
                        var company = Data;
                        // Companies with their own domain must send exactly domain_url. Others
                        // must send exactly link. Both mismatches add the same error text.
                        if (company.has_own_domain == true)
                        {
                            if (company.domain_url != link)
                            {
                                response.IsError = true;
                                response.Errors.Add("[link invalid] for company can change error in future: Code -> Message. Code is in Data and Message is in Status Object");
                            }
                        } else
                        {
                            if (company.link != link)
                            {
                                response.IsError = true;
                                response.Errors.Add("[link invalid] for company can change error in future: Code -> Message. Code is in Data and Message is in Status Object");
                            }
                        }
                    }
                    // Link errors are collected first and returned together in one 400.
                    if (response.IsError)
                    {
                        return BadRequest(response);
                    }

                    // The login company is found by the request's email address, independent of
                    // the company that matched the link.
                    company? loginCompany = await ModuleServices.companyLoginService.getCompanyByEmail(request.email_address);
                    if (loginCompany == null)
                    {
                        response.IsError = true;
                        response.Errors.Add(ResponseMessages.UserNotExistWithEmailAddress.GetErrorDetail());
                        return BadRequest(response);
                    }
                    // A null google_calendar_event_id is treated as an unfinished account, per the
                    // message, and is answered with status 420 rather than 400.
                    if (loginCompany.google_calendar_event_id == null)
                    {
                        response.IsError = true;
                        response.Errors.Add(ResponseMessages.UserBlocked.GetErrorDetail("User Blocked. Owner of this company does not complete account creation"));
                        return StatusCode(420, response);
                    }
                    // The FCM token is stored only when none is saved yet and the request supplies
                    // one, so an existing token is never overwritten here. The company returned by
                    // the update replaces the local copy.
                    if (string.IsNullOrEmpty(loginCompany.FcmToken))
                    {
                        if (!string.IsNullOrEmpty(request.fcmToken)) 
                        {
                            loginCompany.FcmToken = request.fcmToken;
                            loginCompany = await ModuleServices.companyCreationService.updateCompany(loginCompany, loginCompany.company_id);
                        }
                    }
                    // Failures inside the factory call are caught here and return 400 without
                    // logging. They never reach the outer 500 handler.
                    try
                    {
                        var commandOrQueryResponse = await CommandOrQueryFactory
                          .GetInContextMasterCommandFactory(commandOrQueryType.CommandOrQuery, commandOrQueryType.Operation)
                          .company_login(request);
                        return Ok(commandOrQueryResponse);
                    }
                    catch (Exception)
                    {
                        response.IsError = true;
                        response.Errors.Add(ResponseMessages.ExceptionApplication.GetErrorDetail());
                        return BadRequest(response);
                    }
                    
                    
                }
                
                // This is reached for any parsed mode other than the Add command, and returns 200
                // with no body.
                return Ok();
            }
            catch (CommonApplicationException)
            {
                return BadRequest(response);
            }
            catch (Exception ex)
            {
                // Only unexpected exceptions outside the inner try are logged, and they get a 500
                // with the generic application error.
                Logger.Log(ex);

                response.IsError = true;
                response.Errors.Add(ResponseMessages.ExceptionApplication.GetErrorDetail());
                return StatusCode(500, response);
            }
        }
    }
}
