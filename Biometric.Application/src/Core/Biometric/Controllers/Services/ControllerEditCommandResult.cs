/*
 * Extends the shared command result with a status code, so callers that create or edit a
 * controller get the success flag and message plus a specific reason for failure.
 */
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Biometric.Application.Core.Biometric.Exceptions;
using Biometric.Application.Core.Biometric.Models;
using Biometric.Application.Core.DTOs;
using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Exceptions;
using Biometric.Application.Core.Mapping;
using Biometric.Application.Core.Settings;
using Microsoft.Extensions.Logging;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Newtonsoft.Json;
using Controller = Biometric.Application.Core.Entity.Models.Controller;

namespace Biometric.Application.Core.Biometric.Controllers.Services;

public class ControllerEditCommandResult : CommandResult
{
    /// <summary>
    /// Required, so every object initializer must set it; the Hikvision creator and editor set it
    /// on each return path, including success.
    /// </summary>
    public required ControllerEditActionStatusCode Status { get; set; }
}
