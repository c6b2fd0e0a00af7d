/*
 * Input for editing an MCP server, holding every editable setting plus the concurrency stamp that
 * IHasConcurrencyStamp requires. The parameterless constructor leaves each member at its default.
 * The second constructor seeds the input from a detail DTO, so an edit form can start from the
 * stored server and change only some fields.
 */
using System.ComponentModel.DataAnnotations;
using Volo.Abp.Domain.Entities;

namespace Volo.AIManagement.McpServers;

public class McpServerUpdateInput : IHasConcurrencyStamp
{
    public McpServerUpdateInput()
    {
    }

    /// <summary>
    /// Copies every settable member of the detail one by one, except ConcurrencyStamp, which stays
    /// null until a caller sets it.
    /// </summary>
    public McpServerUpdateInput(McpServerDetailDto detail)
    {
        Name = detail.Name;
        DisplayName = detail.DisplayName;
        Description = detail.Description;
        IsActive = detail.IsActive;
        TransportType = detail.TransportType;
        Command = detail.Command;
        Arguments = detail.Arguments;
        WorkingDirectory = detail.WorkingDirectory;
        EnvironmentVariables = detail.EnvironmentVariables;
        Endpoint = detail.Endpoint;
        Headers = detail.Headers;
        AuthType = detail.AuthType;
        ApiKey = detail.ApiKey;
        CustomAuthHeaderName = detail.CustomAuthHeaderName;
        CustomAuthHeaderValue = detail.CustomAuthHeaderValue;
        TimeoutSeconds = detail.TimeoutSeconds;
        MaxRetryAttempts = detail.MaxRetryAttempts;
        RetryDelayMilliseconds = detail.RetryDelayMilliseconds;
        InputSchema = detail.InputSchema;
        ToolsConfiguration = detail.ToolsConfiguration;
        AutoApprove = detail.AutoApprove;
        AllToolsAllowed = detail.AllToolsAllowed;
        AllToolsApprovalRequired = detail.AllToolsApprovalRequired;
    }

    /// <summary>
    /// Required is a data-annotations rule that applies wherever validation runs; the empty-string
    /// default does not pass it.
    /// </summary>
    [Required]
    public string Name { get; set; } = string.Empty;

    public string? DisplayName { get; set; }

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public McpServerTransportType TransportType { get; set; }

    public string? Command { get; set; }

    public string? Arguments { get; set; }

    public string? WorkingDirectory { get; set; }

    public string? EnvironmentVariables { get; set; }

    public string? Endpoint { get; set; }

    public string? Headers { get; set; }

    public McpServerAuthType AuthType { get; set; }

    public string? ApiKey { get; set; }

    public string? CustomAuthHeaderName { get; set; }

    public string? CustomAuthHeaderValue { get; set; }

    /// <summary>
    /// TimeoutSeconds, MaxRetryAttempts and RetryDelayMilliseconds carry no range attribute here,
    /// so zero or negative values reach the consumer unchanged.
    /// </summary>
    public int TimeoutSeconds { get; set; }

    public int MaxRetryAttempts { get; set; }

    public int RetryDelayMilliseconds { get; set; }

    public string? InputSchema { get; set; }

    public string? ToolsConfiguration { get; set; }

    public bool AutoApprove { get; set; }

    public bool AllToolsAllowed { get; set; }

    public bool AllToolsApprovalRequired { get; set; }

    public string? ConcurrencyStamp { get; set; }
}
