/*
 * Turns a stored MCP server configuration into a connected MCP client. Stdio servers get a process
 * transport built from Command, shell-style Arguments, an optional working directory and KEY=VALUE
 * environment lines. Every other transport type goes over HTTP, in SSE mode for Sse and Streamable
 * HTTP otherwise, with headers from the Headers lines plus the one AuthType adds. GetTimeout gives
 * the one timeout used for both connecting and initializing.
 */
using System.Text;
using ModelContextProtocol.Client;

namespace Volo.AIManagement.McpServers;

/// <summary>
/// Connects an MCP client to a server as it is configured: a started process over stdio, or an HTTP
/// endpoint over SSE or Streamable HTTP.
/// </summary>
public static class McpServerClientFactory
{
    public static TimeSpan GetTimeout(McpServerDetailDto server)
    {
        // A zero or negative TimeoutSeconds falls back to 30 seconds, while 45 gives 45 seconds.
        return TimeSpan.FromSeconds(server.TimeoutSeconds > 0 ? server.TimeoutSeconds : 30);
    }

    public static Task<McpClient> CreateAsync(McpServerDetailDto server, CancellationToken cancellationToken = default)
    {
        // A repeated environment variable name makes ToDictionary throw, and so does a null or
        // empty Endpoint for an HTTP server when the Uri is built.
        IClientTransport transport = server.TransportType == McpServerTransportType.Stdio
            ? new StdioClientTransport(new StdioClientTransportOptions
            {
                Name = server.Name,
                Command = server.Command ?? string.Empty,
                Arguments = SplitArguments(server.Arguments),
                WorkingDirectory = string.IsNullOrWhiteSpace(server.WorkingDirectory) ? null : server.WorkingDirectory,
                EnvironmentVariables = ParseLines(server.EnvironmentVariables, '=').ToDictionary(x => x.Key, x => (string?)x.Value)
            })
            : new HttpClientTransport(new HttpClientTransportOptions
            {
                Name = server.Name,
                Endpoint = new Uri(server.Endpoint ?? string.Empty),
                TransportMode = server.TransportType == McpServerTransportType.Sse ? HttpTransportMode.Sse : HttpTransportMode.StreamableHttp,
                AdditionalHeaders = GetHeaders(server),
                ConnectionTimeout = GetTimeout(server)
            });
        return McpClient.CreateAsync(transport, new McpClientOptions { InitializationTimeout = GetTimeout(server) }, cancellationToken: cancellationToken);
    }

    /// <summary>The "Name: value" lines of Headers, and the header that AuthType asks for.</summary>
    private static Dictionary<string, string> GetHeaders(McpServerDetailDto server)
    {
        // Header names compare case-insensitively, so two lines that differ only in case throw as
        // duplicates. An AuthType header replaces a line with the same name.
        var headers = ParseLines(server.Headers, ':').ToDictionary(x => x.Key, x => x.Value, StringComparer.OrdinalIgnoreCase);
        switch (server.AuthType)
        {
            case McpServerAuthType.ApiKey:
                headers["X-API-Key"] = server.ApiKey ?? string.Empty;
                break;
            case McpServerAuthType.Bearer:
                // A null ApiKey gives the value "Bearer ".
                headers["Authorization"] = "Bearer " + server.ApiKey;
                break;
            // A Custom type with a blank header name adds no header, and AuthType values not
            // listed here add none either.
            case McpServerAuthType.Custom when !string.IsNullOrWhiteSpace(server.CustomAuthHeaderName):
                headers[server.CustomAuthHeaderName.Trim()] = server.CustomAuthHeaderValue ?? string.Empty;
                break;
        }

        return headers;
    }

    /// <summary>"KEY=VALUE" (or "Name: value") lines, split at the first separator; other lines are skipped.</summary>
    private static IEnumerable<KeyValuePair<string, string>> ParseLines(string? text, char separator)
    {
        // TrimEntries also strips the carriage return of CRLF line ends.
        foreach (var line in (text ?? string.Empty).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var index = line.IndexOf(separator);
            // A line without the separator, or one that starts with it, is skipped. The line
            // "URL=a=b" gives key URL and value a=b.
            if (index > 0)
            {
                yield return new(line[..index].Trim(), line[(index + 1)..].Trim());
            }
        }
    }

    /// <summary>Splits a command line into arguments as a shell would: on blanks, outside quotes; a backslash escapes the next character.</summary>
    private static List<string> SplitArguments(string? arguments)
    {
        var result = new List<string>();
        var current = new StringBuilder();
        var inArgument = false;
        // Holds the open quote character while inside quotes, and null otherwise. Inside one kind
        // of quote, the other kind is literal.
        char? quote = null;
        for (var i = 0; i < (arguments?.Length ?? 0); i++)
        {
            var c = arguments![i];
            if (quote == null && char.IsWhiteSpace(c))
            {
                if (inArgument)
                {
                    result.Add(current.ToString());
                    current.Clear();
                    inArgument = false;
                }

                continue;
            }

            // A quote pair marks an argument even when it is empty, so "" yields an empty
            // argument.
            inArgument = true;
            if (c == quote)
            {
                quote = null;
            }
            else if (quote == null && c is '"' or '\'')
            {
                quote = c;
            }
            else if (c == '\\' && quote != '\'' && i + 1 < arguments.Length)
            {
                // Inside single quotes a backslash is literal, and a trailing backslash with
                // nothing after it is kept as it is.
                current.Append(arguments[++i]);
            }
            else
            {
                current.Append(c);
            }
        }

        if (inArgument)
        {
            result.Add(current.ToString());
        }

        // For example, --name "my server" a\ b 'c\d' gives --name, my server, a b and c\d. An
        // unclosed quote takes the rest of the string into the last argument.
        return result;
    }
}
